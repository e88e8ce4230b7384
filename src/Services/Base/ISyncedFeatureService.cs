using System.Threading;
using System.Threading.Tasks;
using Welnevel.Ags.Model.DTOs;
using Welnevel.Ags.Services.Models;

namespace Welnevel.Ags.Services.Services.Base
{
    /// <summary>
    /// Contract for making offline copies of a server's feature data and for listing and removing
    /// the server's sync registrations.
    /// </summary>
    public interface ISyncedFeatureService
    {
        /// <summary>
        /// Reports whether offline geodatabase creation has finished.
        /// </summary>
        bool HasCreateOfflineGeodatabaseCompleted { get; }

        /// <summary>
        /// Both overloads take a cancellation token, so callers should expect cancellation to end
        /// the task early rather than return a partial result.
        /// </summary>
        Task<CreateOfflineGeodatabaseResult> CreateOfflineGeodatabaseAsync(CreateOfflineGeodatabaseRequest request, string geodatabaseFileName, CancellationToken cancellationToken);

        Task<CreateOfflineGeodatabaseResult> CreateOfflineGeodatabaseAsync2(CreateOfflineGeodatabaseRequest request, string outputPath, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the current replicas
        /// </summary>
        Task<ReplicaInfoDTO[]> GetReplicasAsync(string replicaNamePrefix = null);

        /// <summary>
        /// Unregisters replicas that start with a given prefix
        /// </summary>
        Task<ResponseResultDTO[]> UnregisterReplicasAsync(string replicaPrefix);

        /// <summary>
        /// Unregisters a replica
        /// </summary>
        Task<ResponseResultDTO> UnregisterReplicaAsync(ReplicaInfoDTO replica);
    }
}
