/*
 * Runs the client services against the in-process server from ServerFixture, which IClassFixture
 * shares across every test in the class. That server lists Basemap at its root and Water and Sewer
 * in the Utilities folder, and Sewer is readable only with valid credentials or a token. The tests
 * check catalog listing, service descriptions, token use, legends, and how failures surface: as
 * null or as a description carrying an error.
 */
using Welnevel.Ags.Model.DTOs;
using Welnevel.Ags.Model.Enums;
using Welnevel.Ags.Services.Assets;
using Welnevel.Ags.Services.Services;
using Xunit;

namespace Welnevel.Ags.Services.Tests
{
    public class ServerJobsTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// These are the credentials the test server accepts; one test passes a wrong password on
        /// purpose.
        /// </summary>
        private const string User = "editor", Password = "Editor#2026";
        private readonly string _url;

        public ServerJobsTests(ServerFixture server)
        {
            // The URL ends in "/arcgis/rest/services" and carries the port assigned when the
            // server started.
            _url = server.ServicesUrl;
        }

        [Fact]
        public async Task CatalogListsTheRootAndItsFolders()
        {
            var progress = new ProgressInfo();
            var catalog = await new CatalogService(_url).GetCatalogDescriptionAsync(true, progress);

            Assert.Equal(new[] { "Utilities" }, catalog.Folders);
            // Root services have an empty Folder, so their line ends in "/". RelativeUrl includes
            // the folder, for example "Utilities/Water/FeatureServer".
            Assert.Equal(new[] { "Basemap/MapServer/", "Utilities/Water/FeatureServer/Utilities", "Utilities/Sewer/MapServer/Utilities" },
                catalog.Services.Select(s => $"{s.RelativeUrl}/{s.Folder}"));
            Assert.Equal(_url, catalog.ServerUrl);
            // After the run, progress holds the total count, the same count as done, and the last
            // service's relative URL as Info.
            Assert.Equal((3, 3, "Utilities/Sewer/MapServer"), (progress.MaxValues, progress.CurrentValue, progress.Info));

            // Passing false skips the folders, so only the root's Basemap is listed.
            var rootOnly = await new CatalogService(_url).GetCatalogDescriptionAsync(false);
            Assert.Equal("Basemap", Assert.Single(rootOnly.Services).Name);

            // This overload returns just the services that match the predicate, and Name includes
            // the folder.
            var featureServices = await new CatalogService(_url).GetCatalogDescriptionAsync(s => s.Type == AgsServiceTypeEnum.FeatureServer);
            Assert.Equal("Utilities/Water", Assert.Single(featureServices).Name);
        }

        [Fact]
        public async Task DescriptionsOfTheCatalogWithCredentials()
        {
            var catalogService = new CatalogService(_url, User, Password);
            var catalog = await catalogService.GetCatalogDescriptionAsync();
            var progress = new ProgressInfo();

            // With credentials, all three services come back with their layers, including the
            // secured Sewer.
            var descriptions = await catalogService.GetServiceDescriptionsAsync(catalog, catalog.Services, progress);

            Assert.Equal(new[] { "Basemap::Roads,Buildings", "Utilities/Water:Utilities:Hydrants,Valves", "Utilities/Sewer:Utilities:Manholes,Pipes" },
                descriptions.Select(d => $"{d.ServiceName}:{d.ServiceFolder}:{string.Join(",", d.Layers.Select(l => l.Name))}"));
            Assert.Equal((3, 3), (progress.MaxValues, progress.CurrentValue));
        }

        [Fact]
        public async Task SecuredServiceNeedsAToken()
        {
            var catalogService = new CatalogService(_url);
            var catalog = await catalogService.GetCatalogDescriptionAsync();
            var all = await catalogService.GetAllServiceDescriptions(catalog);
            // Without credentials the secured service still yields a description with its folder,
            // but its Layers is null rather than an exception being thrown.
            Assert.Equal(new[] { true, true, false }, all.Select(d => d.Layers != null));
            Assert.Equal("Utilities", all[2].ServiceFolder);

            var sewer = _url + "/Utilities/Sewer/MapServer";
            // A wrong password is handled the same way: a description with null Layers.
            Assert.Null((await new AgsService(sewer, User, "wrong").GetServiceDescriptionAsync(default)).Layers);

            var token = await ArcGISHttpClientHelper.GenerateTokenAsync(sewer, User, Password, default);
            // The pre-generated token goes in the password slot with the user name "__token__".
            var described = await new AgsService(sewer, "__token__", token).GetServiceDescriptionAsync(default);
            Assert.Equal(new[] { 0, 1 }, described.Layers.Select(l => l.Id));
            // ServerUrl is the services root, not the host-only form from ParseServerUrl.
            Assert.Equal(("Utilities/Sewer", AgsServiceTypeEnum.MapServer, _url), (described.ServiceName, described.ServiceType, described.ServerUrl));
        }

        [Fact]
        public async Task LegendOfMapAndFeatureServices()
        {
            var legend = await new MapService(_url + "/Basemap/MapServer").GetLegendDescriptionAsync(default);
            Assert.Equal(new[] { "0 Roads: Highway, Street", "1 Buildings: Building" },
                legend.Layers.Select(l => $"{l.LayerId} {l.LayerName}: {string.Join(", ", l.Legend.Select(e => e.Label))}"));
            // Every legend entry carries its image as a string with the same fixed prefix.
            Assert.All(legend.Layers.SelectMany(l => l.Legend), e => Assert.StartsWith("iVBORw0KGgo", e.ImageData));

            var featureLegend = await new FeatureService(_url + "/Utilities/Water/FeatureServer").GetLegendDescriptionAsync(default);
            // Each feature layer here has exactly one legend entry.
            Assert.Equal(new[] { "Hydrant", "Valve" }, featureLegend.Layers.Select(l => l.Legend.Single().Label));
        }

        [Fact]
        public async Task ErrorPaths()
        {
            Assert.Null(await new CatalogService("http://127.0.0.1/services").GetCatalogDescriptionAsync());
            // An unknown service on a running server gives null.
            Assert.Null(await new AgsService(_url + "/Nowhere/MapServer").GetServiceDescriptionAsync(default));

            // An unreachable port gives a description with HasError and a message instead of null.
            // Its ServiceName is still taken from the URL.
            var silent = await new AgsService("http://127.0.0.1:1/arcgis/rest/services/Basemap/MapServer").GetServiceDescriptionAsync(default);
            Assert.True(silent.HasError);
            Assert.False(string.IsNullOrEmpty(silent.ErrorMessage));
            Assert.Equal("Basemap", silent.ServiceName);
        }
    }
}
