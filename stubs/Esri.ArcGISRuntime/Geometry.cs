// Stand-in for the ArcGIS Runtime SDK's geometry (no registry here serves the SDK): parses Esri
// JSON; a polygon ("rings", "spatialReference") comes back as Polygon and is sent on as JSON.
using Newtonsoft.Json.Linq;

namespace Esri.ArcGISRuntime.Geometry
{
    public abstract class Geometry
    {
        private readonly JObject _json;

        protected Geometry(JObject json)
        {
            _json = json;
        }

        public static Geometry FromJson(string json)
        {
            var geometry = JObject.Parse(json);
            return geometry["rings"] is JArray ? new Polygon(geometry) : null;
        }

        internal string ToJson() => _json.ToString(Newtonsoft.Json.Formatting.None);
    }

    public class Polygon : Geometry
    {
        internal Polygon(JObject json) : base(json) { }
    }
}
