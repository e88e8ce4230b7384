// Stand-in for the ArcGIS Runtime SDK's GeodatabaseSyncTask (no registry here serves the SDK):
// runs a feature service's createReplica job over its REST API and polls it to the end.
using Esri.ArcGISRuntime.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Esri.ArcGISRuntime.Tasks.Offline
{
    public class GeodatabaseSyncTask
    {
        private readonly Uri _featureServiceUri;

        public GeodatabaseSyncTask(Uri featureServiceUri)
        {
            _featureServiceUri = featureServiceUri;
        }

        /// <summary>
        /// Polls the job's status at once and then every checkInterval, reporting each status; when
        /// the job ends, awaits completed with the status and, on failure, the server's message.
        /// </summary>
        public async Task<GeodatabaseStatusInfo> GenerateGeodatabaseAsync(GenerateGeodatabaseParameters parameters, Func<GeodatabaseStatusInfo, Exception, Task> completed, TimeSpan checkInterval, IProgress<GeodatabaseStatusInfo> progress, CancellationToken cancellationToken)
        {
            var layerQueries = parameters.LayerQueries.ToDictionary(x => x.Key, x => new
            {
                queryOption = "use" + x.Value.QueryOption,
                where = x.Value.Where,
                useGeometry = x.Value.UseGeometry,
                includeRelated = x.Value.IncludeRelated
            });
            var request = new Dictionary<string, string>
            {
                ["replicaName"] = parameters.GeodatabasePrefixName,
                ["layers"] = string.Join(",", parameters.LayerIds),
                ["layerQueries"] = JsonConvert.SerializeObject(layerQueries),
                ["geometry"] = parameters.Extent?.ToJson(),
                ["geometryType"] = "esriGeometryPolygon",
                ["syncModel"] = "per" + parameters.SyncModel,
                ["dataFormat"] = "sqlite",
                ["async"] = "true",
                ["f"] = "json"
            };

            using var client = new ArcGISHttpClient();
            // Requests here go out without a token, as this stub never consults IdentityManager.
            // In the ArcGIS Runtime SDK, requests to a secured service get their credential
            // through it.
            var job = await GetJsonAsync(client, new Uri($"{_featureServiceUri.AbsoluteUri.TrimEnd('/')}/createReplica"), request, cancellationToken, true);
            var statusUri = new Uri((string)job["statusUrl"]);
            while (true)
            {
                var reply = await GetJsonAsync(client, statusUri, new Dictionary<string, string> { ["f"] = "json" }, cancellationToken, false);
                Enum.TryParse((string)reply["status"], out GeodatabaseSyncStatus status);
                var resultUrl = (string)reply["resultUrl"];
                var statusInfo = new GeodatabaseStatusInfo { Status = status, ResultUri = resultUrl == null ? null : new Uri(resultUrl) };
                progress?.Report(statusInfo);

                if (status == GeodatabaseSyncStatus.Completed)
                    await completed(statusInfo, null);
                else if (status == GeodatabaseSyncStatus.Failed)
                    await completed(statusInfo, new Exception((string)reply["error"]?["message"]));
                else
                {
                    await Task.Delay(checkInterval, cancellationToken);
                    continue;
                }
                return statusInfo;
            }
        }

        private static async Task<JObject> GetJsonAsync(ArcGISHttpClient client, Uri uri, Dictionary<string, string> parameters, CancellationToken cancellationToken, bool forcePost)
        {
            var response = await client.GetOrPostAsync(uri, parameters, cancellationToken, forcePost);
            response.EnsureSuccessStatusCode();
            return JObject.Parse(await response.Content.ReadAsStringAsync(cancellationToken));
        }
    }
}
