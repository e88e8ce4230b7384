/*
 * Lists the services of an ArcGIS Server catalog and fetches their descriptions. The constructor
 * configures the process-wide IdentityManager.Current, so the most recently constructed
 * CatalogService decides how authentication challenges are answered. GetCatalogDescriptionAsync
 * reads the root catalog and then each folder, merging folder services into one list tagged with
 * their folder. The description methods take that merged catalog and build an AgsService from its
 * ServerUrl and each entry's name and type. An optional progress object supplies the cancellation
 * token and receives running counts and the URL being processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Security;
using Newtonsoft.Json;
using Welnevel.Ags.Model.DTOs;
using Welnevel.Ags.Model.Enums;
using Welnevel.Ags.Services.Assets;
using Welnevel.Ags.Services.Models;

namespace Welnevel.Ags.Services.Services
{
    public class CatalogService
    {
        #region Constructors

        public CatalogService(string serverUrl, string userName = null, string userPassword = null)
        {
            _serverUrl = serverUrl;
            _userName = userName;
            _userPassword = userPassword;
            _identityManager = IdentityManager.Current;
            // Assigning ChallengeMethod replaces any handler set earlier, including one from
            // another CatalogService instance.
            _identityManager.ChallengeMethod = info =>
            {
                return _identityManager.GenerateCredentialAsync(_serverUrl, _userName, _userPassword, null);
            };

            // A credential is registered only when both user name and password are non-blank;
            // otherwise challenges fall to the handler above.
            if (!string.IsNullOrWhiteSpace(userName) && !string.IsNullOrWhiteSpace(userPassword))
            {
                var credential = new IdentityManager.Credential
                {
                    ServiceUri = _serverUrl,
                    UserName = _userName,
                    Password = _userPassword
                };

                _identityManager.AddCredential(credential);
            }
        }
        #endregion Constructors

        #region Private Properties

        private readonly string _serverUrl;
        private readonly string _userName;
        private readonly string _userPassword;

        private IdentityManager _identityManager;

        #endregion Private Properties

        #region Public Properties

        public string ServerUrl => _serverUrl;

        #endregion Public Properties

        #region Public Methods

        public async Task<CatalogDescDTO> GetCatalogDescriptionAsync(bool includeFolderServices = true, IAgsProgressInfo progressInfo = null)
        {
            // Passing null as the type checks the URL at server level rather than for a specific
            // service.
            if (!ArcGISHttpClientHelper.CheckAgsRestApiUrl(ServerUrl, null)) return null;

            // Without progress info the token comes from a new source that nothing cancels.
            var cancellationToken = progressInfo?.CancellationToken ?? new CancellationTokenSource().Token;

            var result = await ArcGISHttpClientHelper.GetGenericResponseAsync<CatalogDescDTO>(ServerUrl, new JsonRequestDTO(), cancellationToken, _userName, _userPassword, false);
            
            if (result == null) return null;

            // MaxValues grows during the run: with two folders holding 3 and 4 services it gains 2
            // here, then 3 and 4 as each folder is read, ending at 9 with CurrentValue also at 9.
            if (includeFolderServices && result.Folders != null && result.Folders.Count > 0)
            {
                // Fetch the services of every folder.
                if (progressInfo != null) progressInfo.MaxValues += result.Folders.Count;
                // The root may list folders but no services, so the list is created to receive
                // folder services.
                if (result.Services == null) result.Services = new List<CatalogServiceDTO>();
                foreach (var folder in result.Folders)
                {
                    var folderUrl = $"{ServerUrl}/{folder}";

                    if (progressInfo != null)
                    {
                        ++progressInfo.CurrentValue;
                        progressInfo.Info = folderUrl;
                    }

                    var folderCatalogDesc = await ArcGISHttpClientHelper.GetGenericResponseAsync<CatalogDescDTO>(folderUrl, new JsonRequestDTO(), cancellationToken, _userName, _userPassword, false);
                    // A folder that returns nothing, or no services list, is skipped, and its
                    // services are simply absent from the result.
                    if (folderCatalogDesc?.Services == null) continue;

                    if (progressInfo != null) progressInfo.MaxValues += folderCatalogDesc.Services.Count;
                    foreach (var service in folderCatalogDesc.Services)
                    {
                        if (progressInfo != null)
                        {
                            ++progressInfo.CurrentValue;
                            progressInfo.Info = service.RelativeUrl;
                        }

                        // Tagging the folder here is what lets GetServiceDescriptionAsync later
                        // set ServiceFolder on the description.
                        service.Folder = folder;
                        result.Services.Add(service);
                    }
                }
            }

            // Stamped after merging, since ServerUrl is what the description methods use to build
            // each AgsService URL.
            result.ServerUrl = ServerUrl;
            result.UserName = _userName;
            result.UserPassword = _userPassword;

            return result;
        }

        /// <summary>
        /// This overload always includes folder services, reports no progress, and returns an empty
        /// list when the catalog or its services are null.
        /// </summary>
        public async Task<List<CatalogServiceDTO>> GetCatalogDescriptionAsync(Func<CatalogServiceDTO, bool> whereClause)
        {
            var result = new List<CatalogServiceDTO>();

            var catalogDesc = await GetCatalogDescriptionAsync(true, null);
            if (catalogDesc?.Services == null) return result;
            result.AddRange(catalogDesc.Services.Where(whereClause));

            return result;
        }

        public async Task<ServiceDescDTO> GetServiceDescriptionAsync(CatalogDescDTO catalog, CatalogServiceDTO catalogService, CancellationToken cancellationToken)
        {
            // The second AgsService constructor is used, so the service URL is catalog.ServerUrl,
            // the entry's name and its type joined with slashes.
            var agsService = new AgsService(catalog.ServerUrl, catalogService.Name, catalogService.Type, _userName, _userPassword);

            var serviceDesc = await agsService.GetServiceDescriptionAsync(cancellationToken);
            if (serviceDesc == null) return null;

            serviceDesc.ServiceFolder = catalogService.Folder;

            return serviceDesc;
        }

        public async Task<IList<ServiceDescDTO>> GetServiceDescriptionsAsync(CatalogDescDTO catalog, IList<CatalogServiceDTO> catalogServices, IAgsProgressInfo progressInfo = null)
        {
            var result = new List<ServiceDescDTO>();

            var cancellationToken = progressInfo?.CancellationToken ?? new CancellationTokenSource().Token;

            // The whole count is added up front, and CurrentValue is raised before each fetch, so
            // Info shows the service about to be requested.
            if (progressInfo != null) progressInfo.MaxValues += catalogServices.Count;
            foreach (var catalogService in catalogServices)
            {
                if (progressInfo != null)
                {
                    ++progressInfo.CurrentValue;
                    progressInfo.Info = catalogService.RelativeUrl;
                }

                var serviceDesc = await GetServiceDescriptionAsync(catalog, catalogService, cancellationToken);

                // Null descriptions from a failed URL check or a null response are dropped, so the
                // result can be shorter than the input; request errors come back as HasError DTOs
                // and are kept.
                if (serviceDesc == null) continue;

                result.Add(serviceDesc);
            }

            return result;
        }

        public async Task<IList<ServiceDescDTO>> GetAllServiceDescriptions(CatalogDescDTO catalogDesc, IAgsProgressInfo progressInfo = null)
        {
            var result = new List<ServiceDescDTO>();

            // Here progressInfo is only read for its cancellation token.
            var cancellationToken = progressInfo?.CancellationToken ?? new CancellationTokenSource().Token;

            // catalogDesc.Services must be non-null, or this loop throws.
            foreach (var catalogService in catalogDesc.Services)
            {
                var serviceDesc = await GetServiceDescriptionAsync(catalogDesc, catalogService, cancellationToken);
                if (serviceDesc == null) continue;

                serviceDesc.ServiceFolder = catalogService.Folder;
                result.Add(serviceDesc);
            }

            return result;
        }
        #endregion Public Methods
    }
}
