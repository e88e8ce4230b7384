using Microsoft.AspNetCore.Builder;
using Welnevel.Ags.Services.Models;
using Xunit;

namespace Welnevel.Ags.Services.Tests
{
    /// <summary>
    /// Starts the ArcGIS Server replacement on a free loopback port.
    /// </summary>
    public sealed class ServerFixture : IAsyncLifetime
    {
        private WebApplication _app;

        public string ServicesUrl { get; private set; }

        public async Task InitializeAsync()
        {
            _app = ArcGISServer.Server.Create(["--urls", "http://127.0.0.1:0"]);
            await _app.StartAsync();
            ServicesUrl = _app.Urls.First() + "/arcgis/rest/services";
        }

        public async Task DisposeAsync() => await _app.DisposeAsync();
    }

    /// <summary>
    /// The progress a caller hands in.
    /// </summary>
    public class ProgressInfo : IAgsProgressInfo
    {
        public int MaxValues { get; set; }
        public int CurrentValue { get; set; }
        public string Info { get; set; }
        public CancellationToken CancellationToken { get; set; }
    }
}
