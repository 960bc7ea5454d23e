// Stand-in for Mailgun's messages API, for local runs and tests: POST /v2/{domain}/messages.
// It answers 401 unless the basic auth is user "api" with the key it was started with (--key)
// and 400 for a message without an html body; it stores each message it accepts in the outbox
// (--outbox): a folder a message, holding message.json (from, to, subject, html) and the
// attachments, numbered, under their file names.
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

var app = WebApplication.Create(args);
string auth = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("api:" + app.Configuration["key"]));
string outbox = app.Configuration["outbox"]!;
var plain = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, WriteIndented = true };
app.MapPost("/v2/{domain}/messages", async (HttpRequest request) =>
{
    if (request.Headers.Authorization != auth)
        return Results.Unauthorized();
    var form = await request.ReadFormAsync();
    if (string.IsNullOrEmpty(form["html"]))
        return Results.BadRequest(new { message = "The message has no html body" });
    string id = Guid.NewGuid().ToString();
    string folder = Directory.CreateDirectory(Path.Combine(outbox, id)).FullName;
    var fields = new[] { "from", "to", "subject", "html" }.ToDictionary(name => name, name => form[name].ToString());
    File.WriteAllText(Path.Combine(folder, "message.json"), JsonSerializer.Serialize(fields, plain));
    for (int i = 0; i < form.Files.Count; i++)
    {
        using var saved = File.Create(Path.Combine(folder, i + "-" + Path.GetFileName(form.Files[i].FileName)));
        await form.Files[i].CopyToAsync(saved);
    }
    return Results.Json(new { id, message = "Queued" });
});
app.Run();
