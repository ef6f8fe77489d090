// Stand-in for the picture service: GET /api.php?action=getnews (newest first by addtime) and
// action=gethot (most up first) answer {"list":[...]} from entries.json; any other action is 404.
using System.Text.Json.Nodes;

var app = WebApplication.Create(args);
var entries = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "entries.json")))!.AsArray();

app.MapGet("/api.php", (string action) => action switch
{
    "getnews" => Results.Json(new { list = entries.OrderByDescending(e => (long)e!["addtime"]!) }),
    "gethot" => Results.Json(new { list = entries.OrderByDescending(e => (long)e!["up"]!) }),
    _ => Results.NotFound(),
});

app.Run();
