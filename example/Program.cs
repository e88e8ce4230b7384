// Lists a server's catalog, describes its services, prints a MapServer's legend, makes an offline
// geodatabase of a FeatureServer and lists and unregisters its replicas.
// Usage: dotnet run --project example -- <REST services URL> <output folder> [user name] [password]
using Welnevel.Ags.Model.Enums;
using Welnevel.Ags.Services.Models;
using Welnevel.Ags.Services.Services;

if (args.Length < 2)
{
    Console.WriteLine("Usage: Example <REST services URL> <output folder> [user name] [password]");
    return 1;
}
// ElementAtOrDefault yields null when the user name or password is not given, so an anonymous run
// hands null credentials on to CatalogService and MapService.
string url = args[0], outputFolder = args[1], userName = args.ElementAtOrDefault(2), password = args.ElementAtOrDefault(3);
// Creates the output folder, or does nothing if it already exists, so the offline geodatabase step
// has a folder to write into.
Directory.CreateDirectory(outputFolder);
// The same string names the replica that the offline step creates and serves as the prefix that
// the replicas step lists and unregisters by.
const string ReplicaPrefix = "example";
// A spatial filter in the coordinates of the README's server replacement.
const string PolygonJson = "{\"rings\":[[[0,0],[10,0],[10,10],[0,10],[0,0]]],\"spatialReference\":{\"wkid\":4326}}";

var catalogService = new CatalogService(url, userName, password);
var catalog = await catalogService.GetCatalogDescriptionAsync(true, new ConsoleProgress());
if (catalog == null)
{
    Console.WriteLine($"No catalog at {url}");
    return 1;
}
// A catalog without folders prints an empty list instead of failing on null.
Console.WriteLine($"Folders: {string.Join(", ", catalog.Folders ?? [])}");
catalog.Services.ForEach(s => Console.WriteLine($"Service: {s.RelativeUrl}"));

var descriptions = await catalogService.GetServiceDescriptionsAsync(catalog, catalog.Services, new ConsoleProgress());
foreach (var d in descriptions)
    Console.WriteLine(d.HasError ? $"{d.ServiceName}: {d.ErrorMessage}"
        : $"{d.ServiceName} {d.ServiceType}: layers {(d.Layers == null ? "none given" : string.Join(", ", d.Layers.Select(l => $"{l.Id} {l.Name}")))}");

// Run reports any exception and carries on. On a server without a MapServer, First throws here and
// only "Legend failed" is printed before the next step.
await Run("Legend", async () =>
{
    var map = catalog.Services.First(s => s.Type == AgsServiceTypeEnum.MapServer);
    var legend = await new MapService($"{url}/{map.RelativeUrl}", userName, password).GetLegendDescriptionAsync(default);
    foreach (var layer in legend.Layers)
        Console.WriteLine($"Legend of {map.Name} {layer.LayerName}: {string.Join(", ", layer.Legend.Select(e => e.Label))}");
});

// This lookup sits outside Run: with no FeatureServer description that has layers, First throws
// and the program ends here, before the offline and replica steps.
var feature = descriptions.First(d => d.ServiceType == AgsServiceTypeEnum.FeatureServer && d.Layers != null);
var syncedService = new SyncedFeatureService($"{url}/{feature.ServiceName}/{feature.ServiceType}");
await Run("Offline geodatabase", async () =>
{
    // Every layer of the feature service gets the same check-out clause and the spatial filter.
    // Only features with OBJECTID above 1 that lie inside the polygon are asked for.
    var request = new CreateOfflineGeodatabaseRequest
    {
        ReplicaName = ReplicaPrefix,
        PolygonJson = PolygonJson,
        LayerQueryDefinitions = feature.Layers.Select(l => new LayerQueryDefinition { LayerName = l.Name, CheckOutWhere = "OBJECTID > 1", UseSpatialFilter = true }).ToArray()
    };
    // This form takes the output folder rather than a file name, and the file it chose comes back
    // in result.FileName.
    var result = await syncedService.CreateOfflineGeodatabaseAsync2(request, outputFolder, default);
    Console.WriteLine($"Offline geodatabase of {feature.ServiceName}: {result.FileName}, succeeded {result.IsSucceeded}, {result.EllapsedMilliseconds} ms");
});
await Run("Replicas", async () =>
{
    foreach (var replica in await syncedService.GetReplicasAsync(ReplicaPrefix))
        Console.WriteLine($"Replica {replica.ReplicaName} {replica.ReplicaID}");
    // Prints one success flag for each replica unregistered.
    var results = await syncedService.UnregisterReplicasAsync(ReplicaPrefix);
    Console.WriteLine($"Unregistered: {string.Join(", ", results.Select(r => r.Success))}");
});
return 0;

// Wraps one step so that its failure prints the step's name and message instead of ending the
// program.
static async Task Run(string name, Func<Task> call)
{
    try
    {
        await call();
    }
    catch (Exception ex)
    {
        Console.WriteLine($"{name} failed: {ex.Message}");
    }
}

/// <summary>
/// Prints each step of the progress the library reports.
/// </summary>
class ConsoleProgress : IAgsProgressInfo
{
    private string _info;

    public int MaxValues { get; set; }
    public int CurrentValue { get; set; }
    public CancellationToken CancellationToken { get; set; }

    public string Info
    {
        get { return _info; }
        // The counts printed are the ones already set, so a caller must update CurrentValue and
        // MaxValues before Info for the line to match the step it reports.
        set { _info = value; Console.WriteLine($"[{CurrentValue}/{MaxValues}] {value}"); }
    }
}
