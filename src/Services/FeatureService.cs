/*
 * A MapService built from a service URL alone, passing null for both remaining base constructor
 * arguments.
 */
using System.Dynamic;
using Welnevel.Ags.Services.Assets;

namespace Welnevel.Ags.Services.Services
{
    public class FeatureService : MapService
    {
        #region Constructors

        public FeatureService(string serviceUrl) : base(serviceUrl, null, null)
        {
        }

        #endregion Constructors
    }
}
