namespace Welnevel.Ags.Model.DTOs
{
    /// <summary>
    /// Reply of an operation that reports only whether it succeeded.
    /// </summary>
    public class ResponseResultDTO
    {
        public bool Success { get; set; }
    }
}
