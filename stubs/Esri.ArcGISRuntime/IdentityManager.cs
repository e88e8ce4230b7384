// Plain stand-in for the ArcGIS Runtime SDK's IdentityManager, a sign-in service: it keeps the
// credentials it is given and builds a credential from a user name and password, nothing more.
namespace Esri.ArcGISRuntime.Security
{
    public class IdentityManager
    {
        private readonly List<Credential> _credentials = new List<Credential>();

        public static IdentityManager Current { get; } = new IdentityManager();

        public Func<string, Task<Credential>> ChallengeMethod { get; set; }

        public Task<Credential> GenerateCredentialAsync(string url, string userName, string password, object options)
        {
            return Task.FromResult(new Credential { ServiceUri = url, UserName = userName, Password = password });
        }

        public void AddCredential(Credential credential)
        {
            lock (_credentials) _credentials.Add(credential);
        }

        public class Credential
        {
            public string ServiceUri { get; set; }
            public string UserName { get; set; }
            public string Password { get; set; }
        }
    }
}
