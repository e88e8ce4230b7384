/*
 * Fetches a map service's legend by sending a JSON request to the service URL with "/Legend"
 * appended, along with the credentials kept by the base class.
 */
using System;
using System.Threading.Tasks;
using Welnevel.Ags.Model.DTOs;
using Welnevel.Ags.Services.Assets;
using System.Threading;
using Welnevel.Ags.Model.DTOs.ArcGISServer;
using Welnevel.Ags.Model;
using System.Net.Http;

namespace Welnevel.Ags.Services.Services
{
    /// <summary>
    /// A map service and what it offers, such as its legend.
    /// </summary>
    public class MapService : AgsService
    {
        /// <summary>
        /// Both credentials are optional and default to null, and all three arguments go unchanged
        /// to the base constructor.
        /// </summary>
        public MapService(string serviceUrl, string userName = null, string userPassword = null) : base(serviceUrl,userName,userPassword)
        {

        }

        public async Task<LegendDescDTO> GetLegendDescriptionAsync(CancellationToken cancellationToken)
        {
            // The cancellation token is forwarded to the helper so the caller can stop the legend
            // request.
            return await ArcGISHttpClientHelper.GetGenericResponseAsync<LegendDescDTO>(ServiceUrl + "/Legend", new JsonRequestDTO(), cancellationToken, UserName, UserPassword, false);
        }

    }
}
