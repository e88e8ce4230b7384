// Stands in for the ArcGIS Server REST endpoints the library calls, as no ArcGIS Server can be had
// here: catalog, service descriptions, legends and tokens, served from data.json in this folder.
// Start it with: dotnet run --project stubs/ArcGISServer -- --urls http://127.0.0.1:5080
using System.Collections.Concurrent;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace ArcGISServer
{
    public record Data(User[] Users, Service[] Services);
    public record User(string Username, string Password);
    public record Service(string Name, string Type, bool Secured, Layer[] Layers);
    public record Layer(int Id, string Name, LegendItem[] Legend);
    public record LegendItem(string Label, string ImageData);

    public static class Server
    {
        public static void Main(string[] args) => Create(args).Run();

        public static WebApplication Create(string[] args)
        {
            var data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
            var tokens = new ConcurrentDictionary<string, bool>();
            var app = WebApplication.Create(args);

            app.MapPost("/arcgis/tokens/generateToken", async (HttpRequest request) =>
            {
                var p = await ReadParameters(request);
                if (!data.Users.Any(u => u.Username == p.GetValueOrDefault("username") && u.Password == p.GetValueOrDefault("password")))
                    return Error(400, "Unable to generate token.");
                var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
                tokens[token] = true;
                return Results.Json(new { token, expires = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeMilliseconds() });
            });

            app.Map("/arcgis/rest/services/{**path}", async (HttpRequest request, string path) =>
            {
                var p = await ReadParameters(request);
                path = (path ?? "").Trim('/');
                if (!path.Contains('/'))
                {
                    var folder = path == "" ? null : path;
                    var listed = data.Services.Where(s => FolderOf(s) == folder).Select(s => new { name = s.Name, type = s.Type }).ToArray();
                    var folders = folder == null ? data.Services.Select(FolderOf).Where(f => f != null).Distinct().ToArray() : [];
                    return folder != null && listed.Length == 0 ? Error(404, "Folder not found", 404) : Results.Json(new { folders, services = listed });
                }

                var service = data.Services.FirstOrDefault(s => (path + "/").StartsWith($"{s.Name}/{s.Type}/", StringComparison.OrdinalIgnoreCase));
                if (service == null)
                    return Error(404, "Service not found", 404);
                if (service.Secured && !tokens.ContainsKey(p.GetValueOrDefault("token") ?? ""))
                    return Error(499, "Token Required");

                return path.Substring(service.Name.Length + service.Type.Length + 1).Trim('/').ToLowerInvariant() switch
                {
                    "" => Results.Json(new { layers = service.Layers.Select(l => new { id = l.Id, name = l.Name }) }),
                    "legend" => Results.Json(new { layers = service.Layers.Select(l => new { layerId = l.Id, layerName = l.Name, legend = l.Legend }) }),
                    _ => Error(400, "Unable to complete operation.", 404)
                };
            });
            return app;
        }

        private static string FolderOf(Service service) => service.Name.Contains('/') ? service.Name.Split('/')[0] : null;

        private static IResult Error(int code, string message, int statusCode = 200) =>
            Results.Json(new { error = new { code, message, details = Array.Empty<string>() } }, statusCode: statusCode);

        private static async Task<Dictionary<string, string>> ReadParameters(HttpRequest request)
        {
            var parameters = request.Query.ToDictionary(x => x.Key, x => x.Value.ToString());
            if (request.HasFormContentType)
                foreach (var field in await request.ReadFormAsync())
                    parameters[field.Key] = field.Value.ToString();
            return parameters;
        }
    }
}
