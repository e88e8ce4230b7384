namespace Welnevel.Ags.Model.DTOs
{
    /// <summary>
    /// Parameters of a feature service's unregisterReplica request.
    /// </summary>
    public class ReplicaUnregisterRequestDTO
    {
        public string ReplicaID { get; set; }
    }
}
