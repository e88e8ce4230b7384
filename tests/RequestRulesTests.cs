/*
 * Checks the client's offline rules against fixed inputs, with no server: which URLs count as
 * ArcGIS REST URLs, how AgsService splits a service URL, how request objects become form fields
 * and a form-encoded body, how LayerQueryDefinition joins its filters, and when
 * CreateOfflineGeodatabaseRequest parses its polygon JSON.
 */
using System.Text;
using Welnevel.Ags.Model.DTOs;
using Welnevel.Ags.Model.Enums;
using Welnevel.Ags.Services.Assets;
using Welnevel.Ags.Services.Models;
using Welnevel.Ags.Services.Services;
using Xunit;

namespace Welnevel.Ags.Services.Tests
{
    public class RequestRulesTests
    {
        private const string Services = "https://gis.example.org:6443/arcgis/rest/services";

        [Fact]
        public void UrlRules()
        {
            Assert.True(ArcGISHttpClientHelper.CheckAgsRestApiUrl(Services));
            Assert.True(ArcGISHttpClientHelper.CheckAgsRestApiUrl("https://gis-server.example.org/arcgis/rest/services"));
            Assert.True(ArcGISHttpClientHelper.CheckAgsRestApiUrl(Services + "/Water/Network/FeatureServer", AgsServiceTypeEnum.FeatureServer));
            // When a service type is given, the URL must also end with that type's segment, so a
            // folder path without "FeatureServer" fails.
            Assert.False(ArcGISHttpClientHelper.CheckAgsRestApiUrl(Services + "/Water/Network", AgsServiceTypeEnum.FeatureServer));
            // The path lacks the "rest" segment, so the URL is rejected.
            Assert.False(ArcGISHttpClientHelper.CheckAgsRestApiUrl("https://gis.example.org/arcgis/services"));
            // Only the scheme, host and port are kept, and the whole path is dropped.
            Assert.Equal("https://gis.example.org:6443", ArcGISHttpClientHelper.ParseServerUrl(Services + "/Basemap/MapServer"));

            // The trailing slash is trimmed from ServiceUrl. ServerUrl is the part before the
            // service name, ServiceName keeps its folder ("Water/Network"), and the type comes
            // from the last segment.
            var service = new AgsService(Services + "/Water/Network/FeatureServer/");
            Assert.Equal(Services + "/Water/Network/FeatureServer", service.ServiceUrl);
            Assert.Equal(Services, service.ServerUrl);
            Assert.Equal("Water/Network", service.ServiceName);
            Assert.Equal(AgsServiceTypeEnum.FeatureServer, service.ServiceType);
            Assert.Equal(new Uri(Services + "/Water/Network/FeatureServer/replicas"), service.GetOperationUri("replicas"));

            // The URL is assembled from server, name and type, and the credentials don't change
            // it.
            var built = new AgsService(Services, "Basemap", AgsServiceTypeEnum.MapServer, "user", "secret");
            Assert.Equal(Services + "/Basemap/MapServer", built.ServiceUrl);
        }

        [Fact]
        public async Task RequestEncoding()
        {
            // The fields come in a fixed order with "f=json" appended, and values stay unescaped
            // at this stage.
            var pairs = new TokenRequestDTO("editor", "p w").ToKeyValuePairs();
            Assert.Equal(new[] { "username=editor", "password=p w", "f=json" }, pairs.Select(x => $"{x.Key}={x.Value}"));

            // Anonymous objects work too. Only the first letter of each property name is lowered,
            // so "ReplicaID" becomes "replicaID", and lists become comma-joined values.
            var listed = new { LayerIds = new List<int> { 0, 2 }, ReplicaID = "r1" }.ToKeyValuePairs();
            Assert.Equal(new[] { "layerIds=0,2", "replicaID=r1" }, listed.Select(x => $"{x.Key}={x.Value}"));

            // The value is 17500 × 4 = 70000 characters, so the encoder must handle a large field
            // whole.
            var longValue = string.Concat(Enumerable.Repeat("a b/", 17500));
            var content = new Assets.FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("where", "NAME = 'Č'"),
                new KeyValuePair<string, string>("geometry", longValue),
                new KeyValuePair<string, string>("token", null)
            });
            // Spaces become "+", reserved and non-ASCII characters are percent-encoded as UTF-8
            // bytes, and a null value gives an empty "token=".
            var expected = "where=NAME+%3D+%27%C4%8C%27&geometry=" + string.Concat(Enumerable.Repeat("a+b%2F", 17500)) + "&token=";
            Assert.Equal(expected, Encoding.UTF8.GetString(await content.ReadAsByteArrayAsync()));
            Assert.Equal("application/x-www-form-urlencoded", content.Headers.ContentType.MediaType);
        }

        [Fact]
        public void LayerQueryWhereJoinsTheConditions()
        {
            // A whitespace-only CheckOutWhere is ignored rather than joined.
            Assert.Equal("a=1 OR b=2", new LayerQueryDefinition { LayerWhere = "a=1 OR b=2", CheckOutWhere = " " }.Where);
            Assert.Equal("c=3", new LayerQueryDefinition { CheckOutWhere = "c=3" }.Where);
            // With both set, each part is parenthesised and they are joined by "AND" with no
            // spaces.
            Assert.Equal("(a=1 OR b=2)AND(c=3)", new LayerQueryDefinition { LayerWhere = "a=1 OR b=2", CheckOutWhere = "c=3" }.Where);
        }

        [Fact]
        public void PolygonJsonGivesPolygon()
        {
            var request = new CreateOfflineGeodatabaseRequest
            {
                PolygonJson = "{\"rings\":[[[0,0],[10,0],[10,10],[0,0]]],\"spatialReference\":{\"wkid\":4326}}"
            };
            var polygon = request.Polygon;
            Assert.NotNull(polygon);

            request.PolygonJson = "";
            // Clearing the JSON does not drop the parsed polygon; the same instance is still
            // returned.
            Assert.Same(polygon, request.Polygon);
        }
    }
}
