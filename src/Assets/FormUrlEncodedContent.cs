using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Welnevel.Ags.Services.Assets;

namespace Welnevel.Ags.Services.Assets
{
    /// <summary>
    /// Represents an HTTP content holding urlencoded name valued pairs.
    /// </summary>
    public class FormUrlEncodedContent : ByteArrayContent
    {
        /// <summary>
        /// Creates an instance of urlencoded name value pair content from a list of name-value pairs.
        /// </summary>
        /// <param name="nameValueCollection">The list of name-value pairs, one for each field of the form.</param>
        public FormUrlEncodedContent(IEnumerable<KeyValuePair<string, string>> nameValueCollection) : base(GetContentByteArray(nameValueCollection))
        {
            this.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
        }

        /// <summary>
        /// Spaces become "+" as form encoding expects; null and empty both encode as an empty
        /// string.
        /// </summary>
        static string Encode(string data)
        {
            if (string.IsNullOrEmpty(data))
                return String.Empty;

            return UriExtension.EscapeDataString(data).Replace("%20", "+");
        }

        /// <summary>
        /// Builds "key=value&amp;key=value" in the order of the pairs and returns it as UTF-8
        /// bytes.
        /// </summary>
        private static byte[] GetContentByteArray(IEnumerable<KeyValuePair<string, string>> nameValueCollection)
        {
            if (nameValueCollection == null)
                throw new ArgumentNullException("nameValueCollection");

            // Encode and concatenate data
            StringBuilder formUrlEncodedQuery = new StringBuilder();
            foreach (var pair in nameValueCollection)
            {
                // The separator goes before every pair except the first, so the output has no
                // leading or trailing "&".
                if (formUrlEncodedQuery.Length > 0)
                    formUrlEncodedQuery.Append('&');

                formUrlEncodedQuery.Append(Encode(pair.Key));
                formUrlEncodedQuery.Append('=');
                formUrlEncodedQuery.Append(Encode(pair.Value));
            }

            return Encoding.UTF8.GetBytes(formUrlEncodedQuery.ToString());
        }
    }
}
