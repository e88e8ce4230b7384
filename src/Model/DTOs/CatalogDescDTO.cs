using System.Collections.Generic;

namespace Welnevel.Ags.Model.DTOs
{
    /// <summary>
    /// A server's catalog: its folders and services, with the server and credentials it was read
    /// with.
    /// </summary>
    public class CatalogDescDTO
    {
        public List<string> Folders { get; set; }
        public List<CatalogServiceDTO> Services { get; set; }
        public string ServerUrl { get; set; }
        public string UserName { get; set; }
        public string UserPassword { get; set; }
    }
}
