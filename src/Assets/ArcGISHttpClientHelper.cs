/*
 * Wraps ArcGIS REST calls: request objects are flattened into form pairs and sent with
 * ArcGISHttpClient, and JSON replies come back either raw or deserialized with Newtonsoft.Json.
 * GetGenericResponseAsync first calls GenerateTokenAsync, which finds the server part with
 * ParseServerUrl and posts to that server's token endpoint through GetJsonResponseAsync. The same
 * GetJsonResponseAsync then carries the real request. The remaining methods check, trim and split
 * service URLs around the rest/services path.
 */
using Esri.ArcGISRuntime.Http;
using System;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using Welnevel.Ags.Model.Enums;
using Welnevel.Ags.Model.DTOs;
using System.Threading;
using Welnevel.Ags.Services.Assets;
using System.Text.RegularExpressions;

namespace Welnevel.Ags.Services.Assets
{
    public static class ArcGISHttpClientHelper
    {
        /// <summary>
        /// This is the split point for URLs: ParseServerUrl keeps only what comes before it, while
        /// ParseServiceUrl keeps it as part of the server part.
        /// </summary>
        public const string ARCGIS_REST_SERVICES_ENDPOINT = "/arcgis/rest/services";

        /// <summary>
        /// Returns the reply body only for HTTP 200 when the token has not been cancelled; any
        /// other status, or a cancellation after the reply, gives null. forcePost is passed
        /// unchanged to GetOrPostAsync.
        /// </summary>
        public static async Task<string> GetJsonResponseAsync(string url, JsonRequestDTO request, CancellationToken cancellationToken, bool forcePost = false)
        {
            url = url.TrimEnd('/');
            var data = request.ToKeyValuePairs();

            using (var client = new ArcGISHttpClient())
            {
                var response = await client.GetOrPostAsync(url, data, cancellationToken, forcePost);
                if (response.StatusCode == HttpStatusCode.OK && !cancellationToken.IsCancellationRequested)
                {
                    return await response.Content.ReadAsStringAsync();
                }
            }
            return null;
        }

        public static async Task<TDto> GetGenericResponseAsync<TDto>(string url, JsonRequestDTO request, CancellationToken cancellationToken, string userName = null, string userPassword = null, bool forcePost = false)
        {
            // Blank credentials give no token, so the request goes out without one.
            var token = await GenerateTokenAsync(url, userName, userPassword, cancellationToken);
            if (!string.IsNullOrWhiteSpace(token))
            {
                request.Token = token;
            }

            var jsonResponse = await GetJsonResponseAsync(url, request, cancellationToken, forcePost);
            if (string.IsNullOrWhiteSpace(jsonResponse))
                return default(TDto);

            return Newtonsoft.Json.JsonConvert.DeserializeObject<TDto>(jsonResponse);
        }
        /// <summary>
        /// A username of "__token__", in any letter case, means the password is already a token and
        /// it is returned as is. Otherwise the token service under the server part of url is called
        /// by POST, and a failed call gives null.
        /// </summary>
        public static async Task<string> GenerateTokenAsync(string url, string userName, string userPassword, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrWhiteSpace(userPassword))
                return null;
            if(userName.Equals("__token__", StringComparison.CurrentCultureIgnoreCase))
                return userPassword;

            var server = ParseServerUrl(url);
            var tokenServiceUrl = string.Format("{0}/arcgis/tokens/generateToken", server);

            var tokenRequest = new TokenRequestDTO(userName, userPassword);
            var tokenResponse = await GetJsonResponseAsync(tokenServiceUrl, tokenRequest, cancellationToken, true);
            if (tokenResponse == null) return null;

            var tokenDto = Newtonsoft.Json.JsonConvert.DeserializeObject<TokenResponseDTO>(tokenResponse);
            return tokenDto?.Token;
        }
        public static bool CheckAgsRestApiUrl(string url, AgsServiceTypeEnum? serviceType = null)
        {
            //url must match the following pattern: 
            //.../arcgis/rest/services/<SERVICE NAME>/<SERVICE TYPE>/<RESOURCE>/<OPERATION>)

            var pattern = @"^(http[s]?)://([\w+\.\-]+\w+)(:[\d]+)?(/.+)?/arcgis/rest/services(/.*)*";
            var serviceTypeStr = string.Format("/{0}", serviceType);
            // The type is appended only when the URL does not already end with it. The pattern has
            // no end anchor, so the type then only has to follow rest/services somewhere; for
            // example, a URL ending in "/<type>/0" still matches.
            if (serviceType.HasValue && !url.EndsWith(serviceTypeStr))
                pattern += serviceTypeStr;

            return Regex.IsMatch(url, pattern, RegexOptions.IgnoreCase);
        }
        public static string NormalizeUrl(string url)
        {
            return url.TrimEnd('/');
        }
        /// <summary>
        /// Example: "h/arcgis/rest/services/Folder/Roads/T" gives serverUrl
        /// "h/arcgis/rest/services", serviceName "Folder/Roads" (the part up to the last slash) and
        /// serviceType parsed from "T". Enum.Parse throws when that last segment names no enum
        /// member.
        /// </summary>
        public static void ParseServiceUrl(string serviceUrl, out string serverUrl, out string serviceName, out AgsServiceTypeEnum serviceType)
        {
            var rightIndex = serviceUrl.IndexOf(ARCGIS_REST_SERVICES_ENDPOINT, StringComparison.CurrentCultureIgnoreCase);
            var endpointLength = ARCGIS_REST_SERVICES_ENDPOINT.Length;
            serverUrl = serviceUrl.Substring(0, rightIndex + endpointLength);
            var resourceUrl = serviceUrl.Substring(rightIndex + endpointLength + 1);

            rightIndex = resourceUrl.LastIndexOf('/');
            serviceName = resourceUrl.Substring(0, rightIndex);
            serviceType = (AgsServiceTypeEnum)Enum.Parse(typeof(AgsServiceTypeEnum), resourceUrl.Substring(rightIndex + 1));
        }
        /// <summary>
        /// Keeps everything before the first case-insensitive "/arcgis/rest/services". A URL
        /// without that text makes IndexOf return -1, and Substring then throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string ParseServerUrl(string serviceUrl)
        {
            var rightIndex = serviceUrl.IndexOf(ARCGIS_REST_SERVICES_ENDPOINT, StringComparison.CurrentCultureIgnoreCase);
            return serviceUrl.Substring(0, rightIndex);
        }
    }
}
