// Stand-in for the maker's feedback and update server, which cannot be had here; it is not that
// server. POST /feedback appends each JSON body it receives as one line to feedback.log in the
// working directory. GET /update offers the highest version among the installers named
// StreamTune-<version>.exe in the folder given by --installers, and GET /download/<name> serves
// that file.
using System.Text.Json;
using System.Text.RegularExpressions;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

string installers = Path.GetFullPath(app.Configuration["installers"] ?? "installers");
Directory.CreateDirectory(installers);
string feedbackLog = Path.GetFullPath("feedback.log");
object logLock = new();

app.MapPost("/feedback", async (HttpRequest request) =>
{
    JsonElement feedback;
    try
    {
        using var document = await JsonDocument.ParseAsync(request.Body);
        feedback = document.RootElement.Clone();
    }
    catch (JsonException)
    {
        return Results.BadRequest();
    }
    lock (logLock) File.AppendAllText(feedbackLog, JsonSerializer.Serialize(feedback) + Environment.NewLine);
    return Results.Ok();
});

app.MapGet("/update", (HttpRequest request) =>
{
    var latest = Directory.EnumerateFiles(installers, "StreamTune-*.exe")
        .Select(path => Path.GetFileName(path))
        .Select(name => (name, version: Version.TryParse(name["StreamTune-".Length..^".exe".Length], out var v) ? v : null))
        .Where(x => x.version != null)
        .OrderByDescending(x => x.version)
        .FirstOrDefault();
    if (latest.name == null) return Results.NotFound();
    return Results.Json(new { version = latest.version!.ToString(), url = $"{request.Scheme}://{request.Host}/download/{latest.name}" });
});

app.MapGet("/download/{name}", (string name) =>
{
    string path = Path.Combine(installers, Path.GetFileName(name));
    return Regex.IsMatch(name, @"^StreamTune-.+\.exe$") && File.Exists(path)
        ? Results.File(path, "application/octet-stream", name)
        : Results.NotFound();
});

app.Run(app.Configuration["urls"] ?? "http://localhost:5055");
