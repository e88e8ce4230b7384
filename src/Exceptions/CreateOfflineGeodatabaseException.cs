using System;

namespace Welnevel.Ags.Services.Exceptions
{
    /// <summary>
    /// Represents a failure to create an offline geodatabase.
    /// </summary>
    public class CreateOfflineGeodatabaseException : Exception
    {
        /// <summary>
        /// Creates an instance of a CreateOfflineGeodatabaseException.
        /// </summary>
        public CreateOfflineGeodatabaseException(string message, params object[] args) : base(string.Format(message, args))
        {

        }
    }
}
