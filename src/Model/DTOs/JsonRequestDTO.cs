namespace Welnevel.Ags.Model.DTOs
{
    /// <summary>
    /// Parameters every REST request sends: the JSON format and, when set, the token.
    /// </summary>
    public class JsonRequestDTO
    {
        public string F { get; set; } = "json";
        public string Token { get; set; }
    }
}
