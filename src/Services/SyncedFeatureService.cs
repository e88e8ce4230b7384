/*
 * Builds offline geodatabases from an ArcGIS feature service and manages the service's server-side
 * replicas. CreateOfflineGeodatabaseAsync reads the service description and may first unregister
 * earlier replicas by name prefix. It then maps the request's layer definitions to layer ids and
 * asks GeodatabaseSyncTask to generate the geodatabase; the completion callback downloads the
 * result file and fills the result. The replica methods call the service's replicas and
 * unregisterReplica operations over HTTP and deserialize the JSON with Newtonsoft.Json. The
 * completion flag is instance state, so concurrent builds on one instance overwrite each other's
 * flag.
 */
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Http;
using Esri.ArcGISRuntime.Security;
using Esri.ArcGISRuntime.Tasks.Offline;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Welnevel.Ags.Model.DTOs;
using Welnevel.Ags.Services.Assets;
using Welnevel.Ags.Services.Exceptions;
using Welnevel.Ags.Services.Models;
using Welnevel.Ags.Services.Services.Base;

namespace Welnevel.Ags.Services.Services
{
    public class SyncedFeatureService : FeatureService, ISyncedFeatureService
    {
        private const string OPERATION_Replicas = "replicas";
        private const string OPERATION_UnRegisterReplica = "unregisterReplica";

        /// <summary>
        /// Set to true only inside the completion callback, after the file is downloaded. It is
        /// reset at the start of each build and on any caught failure.
        /// </summary>
        private bool _hasCreateOfflineGeodatabaseCompleted = false;

        public SyncedFeatureService(string serviceUrl) : base(serviceUrl) { }

        public bool HasCreateOfflineGeodatabaseCompleted
        {
            get { return _hasCreateOfflineGeodatabaseCompleted; }
        }

        /// <summary>
        /// Throws CreateOfflineGeodatabaseException when the service description has no layers or
        /// generation fails. Other exceptions caught around generation are wrapped in it along with
        /// their message.
        /// </summary>
        public async Task<CreateOfflineGeodatabaseResult> CreateOfflineGeodatabaseAsync(CreateOfflineGeodatabaseRequest request, string geodatabaseFileName, CancellationToken cancellationToken)
        {
            _hasCreateOfflineGeodatabaseCompleted = false;

            var serviceDesc = await GetServiceDescriptionAsync(cancellationToken);
            // A null description, a null layer array and an empty layer array are all treated as
            // an unreachable service.
            if (serviceDesc == null || serviceDesc.Layers == null || serviceDesc.Layers.Length == 0)
                throw new CreateOfflineGeodatabaseException("Selhalo vytvoření offline geodatabáze '{0}': Nepodařilo se připojit k mapové službě '{1}'", geodatabaseFileName, this.ServiceUrl);

            // Unless a replica per request is wanted, each existing replica whose name starts with
            // ReplicaName (ignoring case) is unregistered before generating, so repeated builds
            // under one name do not leave earlier replicas behind.
            if (!request.CreateReplicaPerRequest)
            {
                //1. Smazání již existujících replik
                await UnregisterReplicasAsync(request.ReplicaName);
            }

            //2. Vytvoření offline geodatabáze
            var layerQueries = GetLayerQueries(request.LayerQueryDefinitions, serviceDesc.Layers);
            // Only layers matched by name in GetLayerQueries are requested. Their ids are the
            // dictionary keys, and request.Polygon, which may be null, is passed as the extent.
            var gdbParams = new GenerateGeodatabaseParameters(layerQueries.Keys, request.Polygon)
            {
                SyncModel = SyncModel.Layer,
                GeodatabasePrefixName = request.ReplicaName,
                LayerQueries = layerQueries
            };

            CreateOfflineGeodatabaseResult result = new CreateOfflineGeodatabaseResult();

            // Create a stopwatch to track how long the generate takes
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            // Create a progress reporter
            var progressReporter = new Progress<GeodatabaseStatusInfo>();
            progressReporter.ProgressChanged += (s, info) => {
            };

            // new Uri throws UriFormatException for a malformed ServiceUrl, before the try block
            // below.
            var gdbTask = new GeodatabaseSyncTask(new Uri(this.ServiceUrl));
            try
            {
                // The callback receives the final status. A one-minute TimeSpan and the progress
                // reporter are passed along with the caller's token.
                await gdbTask.GenerateGeodatabaseAsync(gdbParams, async (statusInfo, exception) =>
                {
                    // A status other than Completed, or no status at all, is reported with the
                    // callback exception's message, which may be empty.
                    if (statusInfo == null || statusInfo.Status != GeodatabaseSyncStatus.Completed)
                        throw new CreateOfflineGeodatabaseException("Offline geodatabázi '{0}' se nepodařilo vytvořit: {1}", geodatabaseFileName, exception?.Message);

                    //Stáhnout offline geodatabázi
                    await DownloadFile(statusInfo.ResultUri, geodatabaseFileName, cancellationToken);

                    // Timing stops only after the download, so the recorded time covers both
                    // generation and download.
                    stopWatch.Stop();
                    result.EllapsedMilliseconds = stopWatch.ElapsedMilliseconds;

                    result.IsSucceeded = true;
                    result.FileName = geodatabaseFileName;

                    _hasCreateOfflineGeodatabaseCompleted = true;
                }, new TimeSpan(0,1,0), progressReporter, cancellationToken);

            }
            catch (Exception ex)
            {
                // The flag is cleared on any failure. Exceptions already of the service's own type
                // are rethrown unchanged; others are wrapped with the file name and message.
                _hasCreateOfflineGeodatabaseCompleted = false;
                if (ex is CreateOfflineGeodatabaseException)
                    throw;

                throw new CreateOfflineGeodatabaseException("Offline geodatabázi '{0}' se nepodařilo vytvořit: {1}", geodatabaseFileName, ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Generates into a new random file name with the .geodatabase extension inside outputPath.
        /// </summary>
        public async Task<CreateOfflineGeodatabaseResult> CreateOfflineGeodatabaseAsync2(CreateOfflineGeodatabaseRequest request, string outputPath, CancellationToken cancellationToken)
        {
            string fileName = GetTempFileName(outputPath);
            return await CreateOfflineGeodatabaseAsync(request, fileName, cancellationToken);
        }

        /// <summary>
        /// Fetches all replicas from the replicas operation using an empty request; a non-blank
        /// prefix then filters them by the start of the name, ignoring case.
        /// </summary>
        public async Task<ReplicaInfoDTO[]> GetReplicasAsync(string replicaNamePrefix = null)
        {
            var client = new ArcGISHttpClient();
            var uri = GetOperationUri(OPERATION_Replicas);
            var request = new JsonRequestDTO();

            var data = request.ToKeyValuePairs();

            // The token comes from a fresh source that nothing cancels, so this call cannot be
            // cancelled from outside.
            using var response = await client.GetOrPostAsync(uri.ToString(), data, new CancellationTokenSource().Token);
            var json = await response.Content.ReadAsStringAsync();

            var result = GetListDTO<ReplicaInfoDTO>(json);
            if (!string.IsNullOrWhiteSpace(replicaNamePrefix))
            {
                result = result.Where(x => x.ReplicaName.StartsWith(replicaNamePrefix, StringComparison.CurrentCultureIgnoreCase)).ToList();
            }
            return result.ToArray();
        }
        /// <summary>
        /// Fetches every replica, then unregisters the matching ones one at a time in order and
        /// collects each server reply; no match gives an empty array.
        /// </summary>
        public async Task<ResponseResultDTO[]> UnregisterReplicasAsync(string replicaPrefix)
        {
            var result = new List<ResponseResultDTO>();
            var replicas = await GetReplicasAsync();

            var replicasToUnregister = replicas.Where(x => x.ReplicaName.StartsWith(replicaPrefix, StringComparison.CurrentCultureIgnoreCase)).ToList();
            foreach (var replica in replicasToUnregister)
            {
                result.Add(await UnregisterReplicaAsync(replica));
            }
            return result.ToArray();
        }
        /// <summary>
        /// Posts only the replica id, as form data built by System.Net.Http's FormUrlEncodedContent
        /// rather than the class of that name in Welnevel.Ags.Services.Assets.
        /// </summary>
        public async Task<ResponseResultDTO> UnregisterReplicaAsync(ReplicaInfoDTO replica)
        {
            var client = new ArcGISHttpClient();
            var uri = GetOperationUri(OPERATION_UnRegisterReplica);

            var request = new ReplicaUnregisterRequestDTO()
            {
                ReplicaID = replica.ReplicaID
            };
            var data = request.ToKeyValuePairs();

            var formContent = new System.Net.Http.FormUrlEncodedContent(data);
            using var response = await client.PostAsync(uri, formContent);
            var json = await response.Content.ReadAsStringAsync();

            return GetDTO<ResponseResultDTO>(json);
        }

        /// <summary>
        /// Streams the response body straight into fileName, which File.Create creates or
        /// overwrites.
        /// </summary>
        private async Task DownloadFile(Uri uri, string fileName, CancellationToken cancellationToken)
        {
            var client = new ArcGISHttpClient();
            using (var response = await client.GetOrPostAsync(uri, null, cancellationToken))
            using (var stream = File.Create(fileName))
            {
                await response.Content.CopyToAsync(stream);
            }
        }
        /// <summary>
        /// Deserializes one DTO from JSON text with a default JsonSerializer; GetListDTO does the
        /// same for a JSON array.
        /// </summary>
        private TDto GetDTO<TDto>(string json)
        {
            using (var stringReader = new StringReader(json))
            using (var jsonReader = new JsonTextReader(stringReader))
            {
                var serializer = new JsonSerializer();
                return serializer.Deserialize<TDto>(jsonReader);
            }
        }
        private IList<TDto> GetListDTO<TDto>(string json)
        {
            using (var stringReader = new StringReader(json))
            using (var jsonReader = new JsonTextReader(stringReader))
            {
                var serializer = new JsonSerializer();
                return serializer.Deserialize<IList<TDto>>(jsonReader);
            }
        }
        /// <summary>
        /// Definitions whose LayerName matches no service layer name (ignoring case) are skipped.
        /// Where joins LayerWhere and CheckOutWhere; for example, "a=1" and "b=2" become
        /// "(a=1)AND(b=2)".
        /// </summary>
        private Dictionary<int, LayerQuery> GetLayerQueries(LayerQueryDefinition[] layerQueryDefinitions, ServiceLayerDTO[] serviceLayerDescriptions)
        {
            var result = new Dictionary<int, LayerQuery>();
            foreach (var layerQueryDefinition in layerQueryDefinitions)
            {
                var serviceLayer = serviceLayerDescriptions.FirstOrDefault(x => x.Name.Equals(layerQueryDefinition.LayerName, StringComparison.CurrentCultureIgnoreCase));
                if (serviceLayer == null)
                    continue;
                var layerQuery = new LayerQuery()
                {
                    IncludeRelated = false,
                    QueryOption = QueryOption.Filter,
                    Where = layerQueryDefinition.Where,
                    UseGeometry = layerQueryDefinition.UseSpatialFilter
                };
                // Two definitions that match the same layer id make Add throw ArgumentException.
                result.Add(serviceLayer.Id, layerQuery);
            }
            return result;
        }
        /// <summary>
        /// Takes a random base name, creating no file, and gives it the .geodatabase extension
        /// inside path, e.g. "k2x0vq4m.3dw" becomes "path\k2x0vq4m.geodatabase".
        /// </summary>
        private string GetTempFileName(string path)
        {
            var fileName = Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
            return Path.Combine(path, fileName + ".geodatabase");
        }
    }
}
