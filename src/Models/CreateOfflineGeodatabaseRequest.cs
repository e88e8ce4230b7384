/*
 * Holds the options for building an offline geodatabase: replica naming, optional per-layer
 * queries and a spatial filter given as JSON.
 */
using Esri.ArcGISRuntime.Geometry;

namespace Welnevel.Ags.Services.Models
{
    public class CreateOfflineGeodatabaseRequest
    {
        private Polygon _polygon = null;
        private string _polygonJson = null;

        public string ReplicaName { get; set; }
        public bool CreateReplicaPerRequest { get; set; }

        /// <summary>
        /// JSON definice polygonu pro prostorový filtr
        /// Mělo by se jednat o vektor
        /// </summary>
        public string PolygonJson
        {
            get { return _polygonJson; }
            // Only non-blank JSON updates Polygon, and JSON for a geometry that is not a polygon
            // sets it to null through the as cast.
            set { _polygonJson = value; if (!string.IsNullOrWhiteSpace(_polygonJson)) _polygon = Esri.ArcGISRuntime.Geometry.Geometry.FromJson(_polygonJson) as Polygon; }
        }
        public Polygon Polygon
        {
            get { return _polygon; }
        }
        public LayerQueryDefinition[] LayerQueryDefinitions { get; set; }
    }
}
