// Stands in for the ArcGIS Server REST endpoints the library calls, as no ArcGIS Server can be had
// here: catalog, service descriptions, legends, tokens, and a FeatureServer's replicas and
// createReplica jobs, whose result is an SQLite file of the features that pass each layer's query;
// all served from data.json in this folder.
// Start it with: dotnet run --project stubs/ArcGISServer -- --urls http://127.0.0.1:5080
using System.Collections.Concurrent;
using System.Security.Cryptography;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ArcGISServer
{
    public record Data(User[] Users, Service[] Services);
    public record User(string Username, string Password);
    public record Service(string Name, string Type, bool Secured, Layer[] Layers);
    public record Layer(int Id, string Name, LegendItem[] Legend, Feature[] Features);
    public record LegendItem(string Label, string ImageData);
    public record Feature(Dictionary<string, object> Attributes, Point Geometry);
    public record Point(double X, double Y);
    public record Replica(string Service, string Name);

    public static class Server
    {
        public static void Main(string[] args) => Create(args).Run();

        public static WebApplication Create(string[] args)
        {
            var data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
            var tokens = new ConcurrentDictionary<string, bool>();
            var replicas = new ConcurrentDictionary<string, Replica>();
            var jobs = new ConcurrentDictionary<string, object>();
            var app = WebApplication.Create(args);

            app.MapPost("/arcgis/tokens/generateToken", async (HttpRequest request) =>
            {
                var p = await ReadParameters(request);
                if (!data.Users.Any(u => u.Username == p.GetValueOrDefault("username") && u.Password == p.GetValueOrDefault("password")))
                    return Error(400, "Unable to generate token.");
                var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
                // Tokens are kept with no expiry check, although the reply gives an expires time;
                // ArcGIS Server refuses a token once it has expired.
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

                var key = $"{service.Name}/{service.Type}";
                var featureServer = service.Type == "FeatureServer";
                switch (path.Substring(key.Length).Trim('/').ToLowerInvariant())
                {
                    case "":
                        return Results.Json(new { layers = service.Layers.Select(l => new { id = l.Id, name = l.Name }) });
                    case "legend":
                        return Results.Json(new { layers = service.Layers.Select(l => new { layerId = l.Id, layerName = l.Name, legend = l.Legend }) });
                    case "replicas" when featureServer:
                        return Results.Json(replicas.Where(r => r.Value.Service == key).Select(r => new { replicaName = r.Value.Name, replicaID = r.Key }));
                    case "unregisterreplica" when featureServer:
                        var replicaId = p.GetValueOrDefault("replicaID") ?? "";
                        var success = replicas.TryGetValue(replicaId, out var replica) && replica.Service == key && replicas.TryRemove(replicaId, out _);
                        return Results.Json(new { success });
                    case "createreplica" when featureServer:
                        var jobId = Guid.NewGuid().ToString("N");
                        var server = $"{request.Scheme}://{request.Host}/arcgis/rest";
                        try
                        {
                            // The replica file is built before the reply is sent, so the first
                            // status poll already finds Completed or Failed. ArcGIS Server instead
                            // runs an async createReplica as a background job that can first
                            // report it as still in progress.
                            CreateReplicaFile(service, p, ResultFile(jobId));
                            replicas[Guid.NewGuid().ToString("B").ToUpperInvariant()] = new Replica(key, p.GetValueOrDefault("replicaName"));
                            jobs[jobId] = new { status = "Completed", resultUrl = $"{server}/directories/arcgisoutput/{jobId}.geodatabase" };
                        }
                        catch (SqliteException ex)
                        {
                            jobs[jobId] = new { status = "Failed", error = new { code = 400, message = ex.Message } };
                        }
                        return Results.Json(new { statusUrl = $"{server}/jobs/{jobId}" });
                    default:
                        return Error(400, "Unable to complete operation.", 404);
                }
            });

            app.Map("/arcgis/rest/jobs/{id}", (string id) => jobs.TryGetValue(id, out var status) ? Results.Json(status) : Error(404, "Job not found", 404));
            app.MapGet("/arcgis/rest/directories/arcgisoutput/{id}.geodatabase", (string id) =>
                jobs.ContainsKey(id) && File.Exists(ResultFile(id)) ? Results.File(ResultFile(id), "application/octet-stream") : Error(404, "File not found", 404));
            return app;
        }

        private static string ResultFile(string jobId) => Path.Combine(Path.GetTempPath(), $"replica-{jobId}.geodatabase");

        /// <summary>
        /// Writes a table per requested layer holding the features that pass the layer's where
        /// clause, run by SQLite, and, where the layer uses the geometry, lie in the polygon sent.
        /// </summary>
        private static void CreateReplicaFile(Service service, Dictionary<string, string> p, string fileName)
        {
            var layerIds = (p.GetValueOrDefault("layers") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
            var layerQueries = JObject.Parse(p.GetValueOrDefault("layerQueries") ?? "{}");
            var geometry = p.GetValueOrDefault("geometry");
            var rings = string.IsNullOrEmpty(geometry) ? null : JObject.Parse(geometry)["rings"].ToObject<double[][][]>();

            using var db = new SqliteConnection($"Data Source={fileName};Pooling=False");
            db.Open();
            db.CreateFunction("inside", (double x, double y) => Inside(rings, x, y));
            foreach (var layer in service.Layers.Where(l => layerIds.Contains(l.Id)))
            {
                var features = layer.Features ?? [];
                var columns = features.SelectMany(f => f.Attributes.Keys).Distinct().ToList();
                var table = $"\"{layer.Name}\"";
                // The result holds plain tables of attribute columns plus SHAPE_X and SHAPE_Y, one
                // point per feature. It lacks the geodatabase system tables and geometry storage
                // that ArcGIS Server writes.
                Execute(db, $"CREATE TABLE {table} ({string.Join(", ", columns.Select(c => $"\"{c}\"").Append("SHAPE_X").Append("SHAPE_Y"))})");
                foreach (var feature in features)
                {
                    var values = columns.Select(c => feature.Attributes.GetValueOrDefault(c)).Append(feature.Geometry.X).Append(feature.Geometry.Y).ToList();
                    Execute(db, $"INSERT INTO {table} VALUES ({string.Join(", ", values.Select((_, i) => "$p" + i))})", values.ToArray());
                }

                var query = layerQueries[layer.Id.ToString()];
                var where = (string)query?["where"];
                var filter = string.IsNullOrWhiteSpace(where) ? "1" : $"({where})";
                if (rings != null && (bool?)query?["useGeometry"] == true)
                    filter += " AND inside(SHAPE_X, SHAPE_Y)";
                Execute(db, $"DELETE FROM {table} WHERE NOT IFNULL({filter}, 0)");
            }
        }

        private static void Execute(SqliteConnection db, string sql, params object[] values)
        {
            using var command = db.CreateCommand();
            command.CommandText = sql;
            for (var i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("$p" + i, values[i] ?? DBNull.Value);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Even-odd rule over all rings: a ray from the point crosses the rings' edges an odd
        /// number of times when the point lies inside.
        /// </summary>
        private static bool Inside(double[][][] rings, double x, double y)
        {
            var inside = false;
            foreach (var ring in rings)
                for (int i = 0, j = ring.Length - 1; i < ring.Length; j = i++)
                    if ((ring[i][1] > y) != (ring[j][1] > y) && x < (ring[j][0] - ring[i][0]) * (y - ring[i][1]) / (ring[j][1] - ring[i][1]) + ring[i][0])
                        inside = !inside;
            return inside;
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
