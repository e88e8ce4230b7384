/*
 * Declares settable members for a maximum count, a current count, a text and a cancellation token.
 */
using System.Threading;

namespace Welnevel.Ags.Services.Models
{
    public interface IAgsProgressInfo
    {
        int MaxValues { get; set; }
        int CurrentValue { get; set; }
        string Info { get; set; }
        CancellationToken CancellationToken { get; set; }
    }
}
