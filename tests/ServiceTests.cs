/*
 * Integration tests that call the running service over HTTP on port 8089 and inspect the
 * run/outbox folder, where the local Mailgun server writes one folder per accepted message. Upload
 * posts raw bytes and returns the path the service reports, after checking the reported length.
 * Send lists the outbox folders before and after a post, so only the messages that post produced
 * are returned. Expected sender and recipient come from src/Web.config, so the tests follow its
 * settings.
 */
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using Xunit;

// Talks HTTP to the site that start.sh serves, and reads the Mailgun stand-in's outbox.
public class ServiceTests
{
    static readonly HttpClient Http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8089/MailServiceInshore.svc/") };
    /// <summary>
    /// BaseDirectory is the test build output, such as tests/bin/Debug/net8.0/, so going up four
    /// levels reaches the repository root.
    /// </summary>
    static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
    static readonly string Outbox = Path.Combine(Root, "run/outbox");

    /// <summary>
    /// Takes the value of the first add element with a matching key; a missing key makes First
    /// throw.
    /// </summary>
    static string Setting(string key) =>
        XDocument.Load(Path.Combine(Root, "src/Web.config")).Descendants("add").First(add => (string?)add.Attribute("key") == key).Attribute("value")!.Value;

    static async Task<string> Upload(string job, byte[] bytes)
    {
        var body = new ByteArrayContent(bytes);
        body.Headers.ContentType = new("application/octet-stream");
        var answer = await Http.PostAsync(job, body);
        var file = JsonDocument.Parse(await answer.Content.ReadAsStringAsync()).RootElement;
        // FileLength comes back as a JSON string, so it is compared with the length as text.
        Assert.Equal(bytes.Length.ToString(), file.GetProperty("FileLength").GetString());
        return file.GetProperty("FilePath").GetString()!;
    }

    // Posts the model and answers what the service said and the folders of the messages it added to the outbox.
    static async Task<(string Answer, string[] Messages)> Send(string job, object model)
    {
        Directory.CreateDirectory(Outbox);
        // An empty difference means the mail server accepted nothing, either because it refused
        // the post or because it was never called.
        var before = Directory.GetDirectories(Outbox);
        var answer = await Http.PostAsync(job, new StringContent(JsonSerializer.Serialize(model), Encoding.UTF8, "application/json"));
        return (await answer.Content.ReadAsStringAsync(), Directory.GetDirectories(Outbox).Except(before).ToArray());
    }

    [Theory]
    [InlineData("UploadCV")]
    [InlineData("UploadCoverLetter")]
    public async Task UploadSavesTheWholeBody(string job)
    {
        // With random bytes, any dropped or repeated chunk changes the file. 20000 bytes needs two
        // full 8192-byte reads plus one of 3616.
        var bytes = new byte[20000]; // more than the service's 8192-byte buffer
        Random.Shared.NextBytes(bytes);
        Assert.Equal(bytes, File.ReadAllBytes(await Upload(job, bytes)));
    }

    [Fact]
    public async Task SendEmailSendsTheMailFromAndToTheSettingsAndAnswersFalseWhenMailgunRefusesIt()
    {
        var (answer, messages) = await Send("SendEmailFromMailGunServer", new { Subject = "Hello", HtmlBody = "<p>Hi</p>" });
        // The service wraps its boolean in a JSON string, so the raw body includes the quotes.
        Assert.Equal("\"true\"", answer);
        var message = JsonDocument.Parse(File.ReadAllText(Path.Combine(Assert.Single(messages), "message.json"))).RootElement;
        Assert.Equal("Hello", message.GetProperty("subject").GetString());
        Assert.Equal("<p>Hi</p>", message.GetProperty("html").GetString());
        Assert.Equal("Inshore<" + Setting("FromMail") + ">", message.GetProperty("from").GetString());
        Assert.Equal(Setting("ToMail"), message.GetProperty("to").GetString());

        (answer, messages) = await Send("SendEmailFromMailGunServer", new { Subject = "Hello", HtmlBody = "" });
        // With an empty html body the mail server answers 400, so no folder appears.
        Assert.Equal("\"false\"", answer);
        Assert.Empty(messages);
    }

    [Fact]
    public async Task JoinAttachesBothUploadsAndAnswersFalseForAPathOutsideTheImageFolderOrWhenMailgunRefusesIt()
    {
        string cv = await Upload("UploadCV", "my cv"u8.ToArray());
        // The letter is passed by file name only, while the CV keeps its full path.
        string letter = Path.GetFileName(await Upload("UploadCoverLetter", "my letter"u8.ToArray()));
        var (answer, messages) = await Send("SendEmailFromMailGunServerJoin", new { Subject = "Join", HtmlBody = "<p>Me</p>", FilePathCV = cv, FilePathCoverLetter = letter });
        Assert.Equal("\"true\"", answer);
        var attachments = Directory.GetFiles(Assert.Single(messages)).Where(file => !file.EndsWith("message.json")).Select(File.ReadAllText);
        // Ordered, because the test does not rely on the order of the attachment files.
        Assert.Equal(new[] { "my cv", "my letter" }, attachments.Order());

        (answer, messages) = await Send("SendEmailFromMailGunServerJoin", new { Subject = "Join", HtmlBody = "<p>Me</p>", FilePathCV = "../Web.config", FilePathCoverLetter = letter });
        // The service refuses the relative path before mailing, so the outbox stays unchanged.
        Assert.Equal("\"false\"", answer);
        Assert.Empty(messages);

        (answer, messages) = await Send("SendEmailFromMailGunServerJoin", new { Subject = "Join", HtmlBody = "", FilePathCV = cv, FilePathCoverLetter = letter });
        Assert.Equal("\"false\"", answer);
        Assert.Empty(messages);
    }
}
