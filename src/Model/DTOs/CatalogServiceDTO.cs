using Welnevel.Ags.Model.Enums;

namespace Welnevel.Ags.Model.DTOs
{
    /// <summary>
    /// One service of a catalog; a folder service is named "Folder/Name".
    /// </summary>
    public class CatalogServiceDTO
    {
        public string Name { get; set; }
        public AgsServiceTypeEnum Type { get; set; }
        public string Folder { get; set; }

        /// <summary>
        /// The service's URL relative to the services endpoint, e.g. "Folder/Name/MapServer".
        /// </summary>
        public string RelativeUrl => $"{Name}/{Type}";
    }
}
