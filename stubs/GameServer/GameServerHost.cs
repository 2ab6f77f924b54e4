// Stand-in for the game's server (not rebuilt): a plain HTTP/1.1 listener on 127.0.0.1 that hands each request's
// body (POST) or query (GET) under /server to GhostServer and answers with its text; /iab/ (the in-app purchase vouchers,
// IabRedeem.php) answers a paid order's voucher or 402 (not paid), the folder /iab/ itself an empty page; a request without
// commands (a plain GET of /server) an empty answer; the update server's live-asset archive (/versions/.../liveassets.par.bin) is
// empty; its IGA ad contents (/versions/.../AdContent.xml) override the menu's ad (location 1) with an ad image that it
// serves (/versions/ads/Menu.png); the version history and bundles (/versions/.../_PACKAGE.txt.bin, .../NAME.unity3d) come
// from UpdateServer; other paths: 404. Started by Program (console) or in-process
// by the tests (port 0 = a free port).
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GameServer
{
    public sealed class GameServerHost : IDisposable
    {
        private readonly TcpListener listener;
        private readonly GhostServer server;
        private readonly Thread thread;
        private volatile bool stopped;
        private int dropCount;

        public Action<string> Log = s => { };

        /// <summary>The update server's version history and bundles (see UpdateServer).</summary>
        public readonly UpdateServer Updates = new UpdateServer();

        public GameServerHost(GhostServer server, int port)
        {
            this.server = server;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            thread = new Thread(Serve) { IsBackground = true, Name = "GameServerHost" };
            thread.Start();
        }

        public int Port { get; private set; }

        /// <summary>Requests read so far (answered, refused or dropped).</summary>
        public int Requests;

        public string Url(string path = "server") { return "http://127.0.0.1:" + Port + "/" + path; }

        /// <summary>The next count requests are read and then hung up on without an answer (a lost connection).</summary>
        public void DropNext(int count) { Interlocked.Exchange(ref dropCount, count); }

        private void Serve()
        {
            while (!stopped)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                // Clients are served one after another on this single thread, and each connection
                // is closed after one answer, unlike a web server, which serves connections side
                // by side and keeps them open between requests.
                try { Handle(client); }
                catch (Exception e) { Log("game server: " + e.GetType().Name + ": " + e.Message); }
                finally { client.Close(); }
            }
        }

        private void Handle(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            byte[] buffer = new byte[65536];
            var received = new System.IO.MemoryStream();
            int headerEnd = -1;
            int contentLength = 0;
            string head = null;
            while (true)
            {
                int n = stream.Read(buffer, 0, buffer.Length);
                if (n <= 0) return;
                received.Write(buffer, 0, n);
                byte[] all = received.ToArray();
                if (headerEnd < 0)
                {
                    headerEnd = IndexOf(all, "\r\n\r\n");
                    if (headerEnd < 0) continue;
                    head = Encoding.ASCII.GetString(all, 0, headerEnd);
                    foreach (string line in head.Split(new[] { "\r\n" }, StringSplitOptions.None))
                        if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                            contentLength = int.Parse(line.Substring(15).Trim());
                }
                // A request without Content-Length counts as having an empty body, so a chunked
                // request body, which an HTTP/1.1 server decodes, reaches GhostServer as an empty
                // string.
                if (all.Length >= headerEnd + 4 + contentLength)
                {
                    string[] requestLine = head.Substring(0, head.IndexOf("\r\n", StringComparison.Ordinal) < 0 ? head.Length : head.IndexOf("\r\n", StringComparison.Ordinal)).Split(' ');
                    Uri uri = new Uri(requestLine[1].StartsWith("/") ? "http://127.0.0.1" + requestLine[1] : requestLine[1]);
                    string body = requestLine[0] == "GET"
                        ? Uri.UnescapeDataString(uri.Query.TrimStart('?'))
                        : Encoding.UTF8.GetString(all, headerEnd + 4, contentLength);
                    Interlocked.Increment(ref Requests);
                    bool iab = uri.AbsolutePath.StartsWith("/iab/");
                    if (uri.AbsolutePath.StartsWith("/versions/") && uri.AbsolutePath.EndsWith("/liveassets.par.bin"))
                    {
                        // the update server's live-asset archive: it holds no assets (an empty archive)
                        byte[] empty = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                        stream.Write(empty, 0, empty.Length);
                        return;
                    }
                    if (uri.AbsolutePath.StartsWith("/versions/") && (uri.AbsolutePath.EndsWith("/AdContent.xml") || uri.AbsolutePath == "/versions/ads/Menu.png"))
                    {
                        // the update server's IGA ad contents: the menu's ad (location 1) from this server
                        string adImage = "http://127.0.0.1:" + Port + "/versions/ads/Menu.png";
                        byte[] content = uri.AbsolutePath.EndsWith(".png")
                            ? Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=")
                            : Encoding.UTF8.GetBytes("<AdContents><AdContent locationid=\"1\" resourceid=\"2\" resourceurl=\"" + adImage + "\" clickurl=\"http://www.example.com/online-ad\" /></AdContents>");
                        byte[] adHeader = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
                        stream.Write(adHeader, 0, adHeader.Length);
                        stream.Write(content, 0, content.Length);
                        return;
                    }
                    if (uri.AbsolutePath.StartsWith("/versions/") && (uri.AbsolutePath.EndsWith(UpdateManager.VERSION_HISTORY_FILE_ENDING) || uri.AbsolutePath.EndsWith(".unity3d")))
                    {
                        // the update server: the package's version history as the build steps write it, the bundles it names
                        string file = uri.AbsolutePath.Substring(uri.AbsolutePath.LastIndexOf('/') + 1);
                        string folder = "http://127.0.0.1:" + Port + uri.AbsolutePath.Remove(uri.AbsolutePath.LastIndexOf('/'));
                        byte[] content = file.EndsWith(".unity3d") ? UpdateServer.Bundle(file.Remove(file.Length - ".unity3d".Length))
                            : Updates.History(file.Substring(UpdateManager.VERSION_HISTORY_PREFIX.Length, file.Length - UpdateManager.VERSION_HISTORY_PREFIX.Length - UpdateManager.VERSION_HISTORY_FILE_ENDING.Length), folder);
                        byte[] updateHeader = Encoding.ASCII.GetBytes((content == null ? "HTTP/1.1 404 Not Found" : "HTTP/1.1 200 OK") + "\r\nContent-Length: " + (content == null ? 0 : content.Length) + "\r\nConnection: close\r\n\r\n");
                        stream.Write(updateHeader, 0, updateHeader.Length);
                        if (content != null) stream.Write(content, 0, content.Length);
                        return;
                    }
                    if (!uri.AbsolutePath.StartsWith("/server") && !uri.AbsolutePath.EndsWith("/server") && !iab) // also the profile exchange's /sc15m/server
                    {
                        byte[] refused = Encoding.ASCII.GetBytes("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                        stream.Write(refused, 0, refused.Length);
                        return;
                    }
                    if (Interlocked.Decrement(ref dropCount) >= 0)
                    {
                        Log("game server: dropped a request");
                        return;
                    }
                    Interlocked.Exchange(ref dropCount, 0);
                    // the voucher folder itself (asked by the server check) answers as a web server's folder does: an empty page
                    string answer = iab ? (uri.AbsolutePath == "/iab/" ? string.Empty : server.Redeem(body)) : server.Answer(uri.AbsolutePath, body);
                    string status = answer != null ? "200 OK" : "402 Payment Required";
                    byte[] payload = Encoding.UTF8.GetBytes(answer ?? "not paid");
                    byte[] header = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: " + payload.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(header, 0, header.Length);
                    stream.Write(payload, 0, payload.Length);
                    return;
                }
            }
        }

        private static int IndexOf(byte[] data, string text)
        {
            byte[] needle = Encoding.ASCII.GetBytes(text);
            for (int i = 0; i <= data.Length - needle.Length; i++)
            {
                int j = 0;
                while (j < needle.Length && data[i + j] == needle[j]) j++;
                if (j == needle.Length) return i;
            }
            return -1;
        }

        public void Dispose()
        {
            stopped = true;
            listener.Stop();
        }
    }
}
