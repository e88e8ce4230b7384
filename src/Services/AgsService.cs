/*
 * Represents one ArcGIS Server REST service endpoint and fetches its JSON description. Both
 * constructors fill the same six read-only fields. The first takes a full service URL, normalizes
 * it and splits it into server, name and type. The second joins given parts into the URL.
 * GetServiceDescriptionAsync checks the URL, requests the description, turns any exception into an
 * error DTO and stamps the parsed location and the credentials onto the result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Welnevel.Ags.Model.DTOs;
using Welnevel.Ags.Model.Enums;
using Welnevel.Ags.Services.Assets;

namespace Welnevel.Ags.Services.Services
{
    public class AgsService
    {
        #region Constructors

        public AgsService(string serviceUrl, string userName = null, string userPassword = null)
        {
            // Normalizing before parsing means the stored ServiceUrl and the parsed parts come
            // from the same string.
            _serviceUrl = ArcGISHttpClientHelper.NormalizeUrl(serviceUrl);
            _userName = userName;
            _userPassword = userPassword;

            ArcGISHttpClientHelper.ParseServiceUrl(_serviceUrl, out _serverUrl, out _serviceName, out _serviceType);
        }

        public AgsService(string serverUrl, string serviceName, AgsServiceTypeEnum serviceType, string userName, string userPassword)
        {
            _serverUrl = serverUrl;
            _serviceName = serviceName;
            _serviceType = serviceType;
            _userName = userName;
            _userPassword = userPassword;

            // No normalization here, and the type is written as the enum value's name, so the
            // server URL must be given without a trailing slash or the result contains a double
            // slash.
            _serviceUrl = $"{serverUrl}/{serviceName}/{serviceType}";
        }

        #endregion Constructors

        #region Private Properties

        private readonly string _serviceUrl;
        private readonly AgsServiceTypeEnum _serviceType;
        private readonly string _userName;
        private readonly string _userPassword;
        private readonly string _serviceName;
        private readonly string _serverUrl;

        #endregion Private Properties

        #region Public Properties

        public string ServiceUrl => _serviceUrl;

        public string ServerUrl => _serverUrl;

        public string ServiceName => _serviceName;

        public AgsServiceTypeEnum ServiceType => _serviceType;

        public string UserName => _userName;

        public string UserPassword => _userPassword;

        #endregion Public Properties

        #region Public Methods

        public async Task<ServiceDescDTO> GetServiceDescriptionAsync(CancellationToken cancellationToken)
        {
            // An URL that fails the check for this service type gives null rather than an error
            // DTO.
            if (!ArcGISHttpClientHelper.CheckAgsRestApiUrl(_serviceUrl, _serviceType)) return null;

            string serverUrl; string serviceName; AgsServiceTypeEnum serviceType;

            // The stamped location comes from re-parsing _serviceUrl into locals, not from the
            // fields the second constructor set.
            ArcGISHttpClientHelper.ParseServiceUrl(_serviceUrl, out serverUrl, out serviceName, out serviceType);

            ServiceDescDTO result;
            try
            {
                result = await ArcGISHttpClientHelper.GetGenericResponseAsync<ServiceDescDTO>(_serviceUrl, new JsonRequestDTO(), cancellationToken, UserName, UserPassword, false);
            }
            catch (Exception ex)
            {
                // A cancelled request also lands here, since its exception derives from Exception,
                // and it comes back as an error DTO instead of propagating.
                result = new ServiceDescDTO
                {
                    HasError = true,
                    ErrorMessage = ex.Message
                };
            }

            // A null response returns null without stamping.
            if (result == null) return null;

            result.ServerUrl = serverUrl;
            result.ServiceName = serviceName;
            result.ServiceType = serviceType;
            result.UserName = UserName;
            result.UserPassword = UserPassword;

            return result;
        }

        public Uri GetOperationUri(string operation)
        {
            // The operation is appended as-is after a slash, with no escaping.
            return new Uri($"{ServiceUrl}/{operation}");
        }
        #endregion Public Methods

    }
}
