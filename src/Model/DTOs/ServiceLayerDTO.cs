namespace Welnevel.Ags.Model.DTOs
{
    /// <summary>
    /// One layer of a service description.
    /// </summary>
    public class ServiceLayerDTO
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
