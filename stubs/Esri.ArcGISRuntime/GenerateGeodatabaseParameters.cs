// Stand-in for the ArcGIS Runtime SDK's offline task types (no registry here serves the SDK):
// what GeodatabaseSyncTask sends to a feature service's createReplica and what it reports back.
namespace Esri.ArcGISRuntime.Tasks.Offline
{
    public class GenerateGeodatabaseParameters
    {
        public GenerateGeodatabaseParameters(IEnumerable<int> layerIds, Geometry.Geometry extent)
        {
            LayerIds = layerIds.ToArray();
            Extent = extent;
        }

        public int[] LayerIds { get; }
        public Geometry.Geometry Extent { get; }
        public SyncModel SyncModel { get; set; }
        public string GeodatabasePrefixName { get; set; }
        public IDictionary<int, LayerQuery> LayerQueries { get; set; }
    }

    public class LayerQuery
    {
        public bool IncludeRelated { get; set; }
        public QueryOption QueryOption { get; set; }
        public string Where { get; set; }
        public bool UseGeometry { get; set; }
    }

    public class GeodatabaseStatusInfo
    {
        public GeodatabaseSyncStatus Status { get; set; }
        public Uri ResultUri { get; set; }
    }

    // Sent as the REST API's "useFilter" and "perLayer".
    public enum QueryOption { Filter }

    public enum SyncModel { Layer }

    public enum GeodatabaseSyncStatus { InProgress, Completed, Failed }
}
