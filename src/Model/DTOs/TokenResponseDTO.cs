namespace Welnevel.Ags.Model.DTOs
{
    /// <summary>
    /// Reply of the token service's generateToken request.
    /// </summary>
    public class TokenResponseDTO
    {
        public string Token { get; set; }
    }
}
