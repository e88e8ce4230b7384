namespace Welnevel.Ags.Model.DTOs
{
    /// <summary>
    /// One replica registered on a feature service.
    /// </summary>
    public class ReplicaInfoDTO
    {
        public string ReplicaName { get; set; }
        public string ReplicaID { get; set; }
    }
}
