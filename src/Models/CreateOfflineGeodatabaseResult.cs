/*
 * Reports the outcome of an offline geodatabase build: file, messages, success and elapsed time.
 */
namespace Welnevel.Ags.Services.Models
{
    public class CreateOfflineGeodatabaseResult
    {
        public string FileName { get; set; }
        public string[] Messages { get; set; }
        public bool IsSucceeded { get; set; }
        public long EllapsedMilliseconds { get; set; }
    }
}
