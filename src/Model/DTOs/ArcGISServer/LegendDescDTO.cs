namespace Welnevel.Ags.Model.DTOs.ArcGISServer
{
    /// <summary>
    /// A map service's legend: for each layer, its legend entries.
    /// </summary>
    public class LegendDescDTO
    {
        public LegendLayerDTO[] Layers { get; set; }
    }
}
