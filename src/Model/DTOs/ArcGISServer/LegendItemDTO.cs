namespace Welnevel.Ags.Model.DTOs.ArcGISServer
{
    /// <summary>
    /// One legend entry: its label and its image as base64 data.
    /// </summary>
    public class LegendItemDTO
    {
        public string Label { get; set; }
        public string ImageData { get; set; }
    }
}
