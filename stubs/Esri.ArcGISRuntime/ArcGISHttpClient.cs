// Stand-in for the ArcGIS Runtime SDK's ArcGISHttpClient (no registry here serves the SDK): a GET
// with the parameters in the query string, or a form POST.
namespace Esri.ArcGISRuntime.Http
{
    public class ArcGISHttpClient : HttpClient
    {
        public Task<HttpResponseMessage> GetOrPostAsync(string url, IEnumerable<KeyValuePair<string, string>> parameters, CancellationToken cancellationToken, bool forcePost = false)
        {
            return GetOrPostAsync(new Uri(url), parameters, cancellationToken, forcePost);
        }

        public async Task<HttpResponseMessage> GetOrPostAsync(Uri uri, IEnumerable<KeyValuePair<string, string>> parameters, CancellationToken cancellationToken, bool forcePost = false)
        {
            var content = new FormUrlEncodedContent(parameters ?? []);
            if (forcePost)
                return await PostAsync(uri, content, cancellationToken);

            var query = await content.ReadAsStringAsync(cancellationToken);
            return await GetAsync(query.Length == 0 ? uri.AbsoluteUri : $"{uri.AbsoluteUri}?{query}", cancellationToken);
        }
    }
}
