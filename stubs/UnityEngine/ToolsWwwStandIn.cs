// Stand-in for the Unity engine (UnityEngine.dll): WWW's http:// downloads, on this machine only (loopback hosts:
// the server stand-ins); any other host is refused as unresolvable. The download is done when the WWW is made. A downloaded
// bundle (the update server's) is a zip archive of the bundle's files.
using System;
using System.Net.Http;

namespace UnityEngine
{
    public partial class WWW
    {
        private static readonly HttpClient HttpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>The asset bundle of a downloaded archive (its files by their paths); null when the data is none.</summary>
        private static AssetBundle FromArchive(byte[] archive)
        {
            if (archive == null) return null;
            var files = new System.Collections.Generic.Dictionary<string, byte[]>();
            try
            {
                using (var zip = new System.IO.Compression.ZipArchive(new System.IO.MemoryStream(archive)))
                    foreach (System.IO.Compression.ZipArchiveEntry entry in zip.Entries)
                        using (var content = new System.IO.MemoryStream())
                        {
                            entry.Open().CopyTo(content);
                            files[entry.FullName] = content.ToArray();
                        }
            }
            catch (System.IO.InvalidDataException) { return null; }
            return new AssetBundle(files);
        }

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
