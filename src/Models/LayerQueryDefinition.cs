namespace Welnevel.Ags.Services.Models
{
    /// <summary>
    /// Query for one layer taken offline, built from the layer's own condition and an extra
    /// checkout condition.
    /// </summary>
    public class LayerQueryDefinition
    {
        /// <summary>
        /// Název vrstvy obsažená v definiční konfiguraci
        /// </summary>
        public string LayerName { get; set; }

        /// <summary>
        /// Výraz pro definiční dotaz
        /// </summary>
        public string LayerWhere { get; set; }

        /// <summary>
        /// Dodatečný dotaz přidaný k dotazu konfiguraci vrstvy
        /// </summary>
        public string CheckOutWhere { get; set; }

        /// <summary>
        /// Zda se má při dotazu na vrstvu využít prostorový filtr
        /// </summary>
        public bool UseSpatialFilter { get; set; }

        /// <summary>
        /// Zřetězení definice dotazu pro konfigurační vrstvu a dodatečnému dotazu
        /// </summary>
        public string Where
        {
            get
            {
                // A blank part is dropped; when both are present they are wrapped in parentheses
                // so an OR inside either one keeps its meaning: "a=1 OR b=2" and "c=3" give "(a=1
                // OR b=2)AND(c=3)".
                if (string.IsNullOrWhiteSpace(CheckOutWhere))
                    return LayerWhere;
                else
                if (string.IsNullOrWhiteSpace(LayerWhere))
                    return CheckOutWhere;
                else
                    return string.Format("({0})AND({1})", LayerWhere, CheckOutWhere);
            }
        }
    }
}
