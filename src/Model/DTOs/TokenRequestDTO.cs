namespace Welnevel.Ags.Model.DTOs
{
    /// <summary>
    /// Parameters of the token service's generateToken request.
    /// </summary>
    public class TokenRequestDTO : JsonRequestDTO
    {
        public TokenRequestDTO(string userName, string password)
        {
            Username = userName;
            Password = password;
        }

        public string Username { get; set; }
        public string Password { get; set; }
    }
}
