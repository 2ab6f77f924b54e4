// Stand-in for the Unity engine (UnityEngine.dll): WWW's http:// downloads, on this machine only (loopback hosts:
// the server stand-ins); any other host is refused as unresolvable. The download is done when the WWW is made.
using System;
using System.Net.Http;

namespace UnityEngine
{
    public partial class WWW
    {
        private static readonly HttpClient HttpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>GETs the URL from a loopback host: the body, with error set as Unity does (the status line) when the
        /// answer is not a success or the host can't be reached.</summary>
        private byte[] Http(string address)
        {
            Uri uri;
            if (!Uri.TryCreate(address, UriKind.Absolute, out uri) || !uri.IsLoopback)
            {
                error = "Could not resolve host: " + address;
                return null;
            }
            try
            {
                using (HttpResponseMessage response = HttpClient.GetAsync(uri).GetAwaiter().GetResult())
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                    return response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                }
            }
            catch (Exception exception)
            {
                error = exception is HttpRequestException && exception.InnerException != null ? exception.InnerException.Message : exception.Message;
                return null;
            }
        }
    }
}
