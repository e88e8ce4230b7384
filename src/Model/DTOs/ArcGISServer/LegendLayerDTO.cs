namespace Welnevel.Ags.Model.DTOs.ArcGISServer
{
    /// <summary>
    /// The legend entries of one layer.
    /// </summary>
    public class LegendLayerDTO
    {
        public int LayerId { get; set; }
        public string LayerName { get; set; }
        public LegendItemDTO[] Legend { get; set; }
    }
}
