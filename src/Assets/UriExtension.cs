using System;
using System.Linq;
using System.Text;

namespace Welnevel.Ags.Services.Assets
{
    internal static class UriExtension
    {
        // To enable redirect response, the uri length cannot be greater than 32KB
        // else will get Uri Too Long = 414 error response.
        private const int MaximumLimit = 32000;

        /// <summary>
        /// Uri.EscapeDataString rejects very long input, so longer strings are escaped in chunks of
        /// MaximumLimit characters and joined.
        /// </summary>
        public static string EscapeDataString(string stringToEscape)
        {
            if (stringToEscape.Length < MaximumLimit)
            {
                return Uri.EscapeDataString(stringToEscape);
            }
            else
            {
                // create a string builder
                var sb = new StringBuilder();
                // For a length of 70000 this is 2: chunks at 0 and 32000, then the remaining 6000
                // characters from 64000.
                int numOfMultiples = stringToEscape.Length / MaximumLimit;
                for (int i = 0; i <= numOfMultiples; i++)
                {
                    if (i < numOfMultiples)
                    {
                        sb.Append(Uri.EscapeDataString(stringToEscape.Substring(MaximumLimit * i, MaximumLimit)));
                    }
                    else
                    {
                        sb.Append(Uri.EscapeDataString(stringToEscape.Substring(MaximumLimit * i)));
                    }
                }

                // return our string (now split) in the Uri
                return sb.ToString();
            }
        }
    }
}
