using System.Text.Json;
using Xunit;

// Talks HTTP to the site that start.sh serves.
public class ServiceTests
{
    static readonly HttpClient Http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8089/MailServiceInshore.svc/") };

    static async Task<JsonElement> Upload(string job, byte[] bytes)
    {
        var body = new ByteArrayContent(bytes);
        body.Headers.ContentType = new("application/octet-stream");
        var answer = await Http.PostAsync(job, body);
        return JsonDocument.Parse(await answer.Content.ReadAsStringAsync()).RootElement;
    }

    [Theory]
    [InlineData("UploadCV")]
    [InlineData("UploadCoverLetter")]
    public async Task UploadSavesTheWholeBody(string job)
    {
        var bytes = new byte[20000]; // more than the service's 8192-byte buffer
        Random.Shared.NextBytes(bytes);
        var file = await Upload(job, bytes);
        Assert.Equal("20000", file.GetProperty("FileLength").GetString());
        Assert.Equal(bytes, File.ReadAllBytes(file.GetProperty("FilePath").GetString()!));
    }
}
