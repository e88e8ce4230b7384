/*
 * Runs SyncedFeatureService's offline-geodatabase calls against the Water FeatureServer of the
 * server that ServerFixture exposes, and checks three things: the SQLite file produced, the
 * replicas registered and the exception raised on failure. Each test builds its request with
 * Request and reads the file back with ReadTables, which lists the OBJECTIDs left in the Hydrants
 * and Valves tables. The fixture's server is shared by all tests of the class. Each test uses its
 * own replica names, so a prefix lookup in one test does not see replicas made by another.
 */
using Microsoft.Data.Sqlite;
using Welnevel.Ags.Services.Exceptions;
using Welnevel.Ags.Services.Models;
using Welnevel.Ags.Services.Services;
using Xunit;

namespace Welnevel.Ags.Services.Tests
{
    public class OfflineGeodatabaseTests : IClassFixture<ServerFixture>
    {
        private readonly string _url;
        private readonly string _water;
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test writes into its own
        /// temporary folder.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

        public OfflineGeodatabaseTests(ServerFixture server)
        {
            _url = server.ServicesUrl;
            _water = _url + "/Utilities/Water/FeatureServer";
        }

        /// <summary>
        /// With the defaults the tests expect Hydrants 1, 4 and Valves 1, 3. checkOutWhere replaces
        /// only the hydrants check-out clause, which lets the failure test send a column the table
        /// lacks.
        /// </summary>
        private static CreateOfflineGeodatabaseRequest Request(string replicaName, bool perRequest = false, string checkOutWhere = "ZONE = 'north'") => new()
        {
            ReplicaName = replicaName,
            CreateReplicaPerRequest = perRequest,
            PolygonJson = "{\"rings\":[[[0,0],[10,0],[10,10],[0,10],[0,0]]],\"spatialReference\":{\"wkid\":4326}}",
            LayerQueryDefinitions =
            [
                new LayerQueryDefinition { LayerName = "hydrants", LayerWhere = "STATUS = 'active'", CheckOutWhere = checkOutWhere },
                new LayerQueryDefinition { LayerName = "Valves", UseSpatialFilter = true },
                new LayerQueryDefinition { LayerName = "Mains" }
            ]
        };

        /// <summary>
        /// This is an iterator: the connection opens on the first MoveNext and is disposed only
        /// when enumeration ends, which ToArray in each test forces. Pooling=False lets the file be
        /// released at that point rather than held by a pool.
        /// </summary>
        private static IEnumerable<string> ReadTables(string fileName)
        {
            using var db = new SqliteConnection($"Data Source={fileName};Pooling=False");
            db.Open();
            foreach (var table in new[] { "Hydrants", "Valves" })
            {
                using var command = db.CreateCommand();
                command.CommandText = $"SELECT OBJECTID FROM {table} ORDER BY OBJECTID";
                using var reader = command.ExecuteReader();
                var ids = new List<long>();
                while (reader.Read()) ids.Add(reader.GetInt64(0));
                yield return $"{table}: {string.Join(", ", ids)}";
            }
        }

        [Fact]
        public async Task GeodatabaseHoldsWhatTheQueriesSelect()
        {
            var service = new SyncedFeatureService(_water);
            var fileName = Path.Combine(_folder, "water.geodatabase");

            var result = await service.CreateOfflineGeodatabaseAsync(Request("checkout"), fileName, default);

            Assert.True(result.IsSucceeded);
            Assert.Equal(fileName, result.FileName);
            Assert.True(service.HasCreateOfflineGeodatabaseCompleted);
            Assert.Equal(new[] { "Hydrants: 1, 4", "Valves: 1, 3" }, ReadTables(fileName).ToArray());
        }

        [Fact]
        public async Task GeodatabaseInAFolder()
        {
            var result = await new SyncedFeatureService(_water).CreateOfflineGeodatabaseAsync2(Request("folder"), _folder, default);

            Assert.Equal(_folder, Path.GetDirectoryName(result.FileName));
            Assert.EndsWith(".geodatabase", result.FileName);
            Assert.Equal(new[] { "Hydrants: 1, 4", "Valves: 1, 3" }, ReadTables(result.FileName).ToArray());
        }

        [Fact]
        public async Task ReplicasByPrefix()
        {
            var service = new SyncedFeatureService(_water);
            await service.CreateOfflineGeodatabaseAsync2(Request("keep"), _folder, default);
            await service.CreateOfflineGeodatabaseAsync2(Request("perrun"), _folder, default);
            await service.CreateOfflineGeodatabaseAsync2(Request("PerRun"), _folder, default);
            // After three default creations, the lookup by "perrun" must find exactly one replica.
            // The replicas "keep" and "PerRun" must not add to that count.
            Assert.Single(await service.GetReplicasAsync("perrun"));

            // A per-request creation under the same name must add a second replica with an ID of
            // its own.
            await service.CreateOfflineGeodatabaseAsync2(Request("perrun", perRequest: true), _folder, default);
            var replicas = await service.GetReplicasAsync("perrun");
            Assert.Equal(2, replicas.Length);
            Assert.Equal(2, replicas.Select(r => r.ReplicaID).Distinct().Count());

            // Unregistering by the prefix must give one true per "perrun" replica, and "keep",
            // which the prefix does not match, must survive it.
            var results = await service.UnregisterReplicasAsync("perrun");
            Assert.Equal(new[] { true, true }, results.Select(r => r.Success));
            Assert.Empty(await service.GetReplicasAsync("perrun"));
            Assert.Contains(await service.GetReplicasAsync(), r => r.ReplicaName == "keep");
        }

        [Fact]
        public async Task FailuresEndInCreateOfflineGeodatabaseException()
        {
            var missing = new SyncedFeatureService(_url + "/Utilities/Gas/FeatureServer");
            // The test relies on the server having no Gas service, so the createReplica request
            // itself fails; the library must still surface that as
            // CreateOfflineGeodatabaseException.
            await Assert.ThrowsAsync<CreateOfflineGeodatabaseException>(() => missing.CreateOfflineGeodatabaseAsync2(Request("gas"), _folder, default));

            var service = new SyncedFeatureService(_water);
            await service.CreateOfflineGeodatabaseAsync2(Request("bad"), _folder, default);
            // With NOPE = 1 as the hydrants clause, the stub server's SQLite DELETE fails with "no
            // such column: NOPE". The job is then reported Failed with that message, and the
            // exception must carry it.
            var ex = await Assert.ThrowsAsync<CreateOfflineGeodatabaseException>(() => service.CreateOfflineGeodatabaseAsync2(Request("bad", checkOutWhere: "NOPE = 1"), _folder, default));
            Assert.Contains("no such column: NOPE", ex.Message);
            // The flag must read false after this failure even though the "bad" creation just
            // before succeeded on the same instance.
            Assert.False(service.HasCreateOfflineGeodatabaseCompleted);
        }
    }
}
