using Welnevel.Ags.Model.Enums;

namespace Welnevel.Ags.Model.DTOs
{
    /// <summary>
    /// A service's description with its layers, or the error that kept it from being read.
    /// </summary>
    public class ServiceDescDTO
    {
        public ServiceLayerDTO[] Layers { get; set; }
        public string ServerUrl { get; set; }
        public string ServiceName { get; set; }
        public AgsServiceTypeEnum ServiceType { get; set; }
        public string ServiceFolder { get; set; }
        public string UserName { get; set; }
        public string UserPassword { get; set; }
        public bool HasError { get; set; }
        public string ErrorMessage { get; set; }
    }
}
