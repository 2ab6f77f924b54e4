// The host's part of the network when frames take no real time (the Player without --realtime): the game's HTTP
// requests (HttpRequest, asynchronous sockets) go to this relay on 127.0.0.1, which passes them on to the server
// address at once and hands the answers (or a refused connection, as a reset) to the game only between frames. So no
// answer lands in the middle of a frame, and the same input and server give the same frames on any machine.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Player
{
    public static class NetworkGate
    {
        private static readonly ManualResetEventSlim Gate = new ManualResetEventSlim(false);
        private static TcpListener listener;
        private static string upstreamIp;
        private static int upstreamPort;
        private static int handing;

        /// <summary>Points the game's server address (GAME_SERVER, else the ServerOverride) at the relay; the address it
        /// had is where the relay passes the requests on. Returns the GAME_SERVER to restore.</summary>
        public static string Redirect()
        {
            string before = Environment.GetEnvironmentVariable("GAME_SERVER");
            AppConfig.AssetLoader.A(out upstreamIp, out upstreamPort);
            if (string.IsNullOrEmpty(upstreamIp)) return before;
            if (listener == null)
            {
                listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                Task.Run(Accept);
            }
            Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            return before;
        }

        /// <summary>Between frames: the held answers reach the game while wait runs.</summary>
        public static void Between(Action wait)
        {
            Gate.Set();
            try
            {
                wait();
                for (int i = 0; i < 1000 && Volatile.Read(ref handing) > 0; i++) Thread.Sleep(1);
            }
            finally { Gate.Reset(); }
        }

        private static async Task Accept()
        {
            while (true)
            {
                TcpClient game = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Pipe(game, upstreamIp, upstreamPort));
            }
        }

        private static async Task Pipe(TcpClient game, string ip, int port)
        {
            NetworkStream fromGame = game.GetStream();
            byte[] buffer = new byte[16384];
            int count = await fromGame.ReadAsync(buffer, 0, buffer.Length);
            // the game's HttpRequest writes the absolute URL in its request line; other requests (the engine's WWW, which
            // waits for its answer inside the frame) pass at once
            bool held = count > 0 && Encoding.ASCII.GetString(buffer, 0, Math.Min(count, 16)).Contains(" http://");
            var server = new TcpClient();
            try
            {
                await server.ConnectAsync(ip, port);
            }
            catch (SocketException)
            {
                Hand(held, () => { game.Client.LingerState = new LingerOption(true, 0); game.Close(); });
                return;
            }
            NetworkStream toServer = server.GetStream();
            await toServer.WriteAsync(buffer, 0, count);
            _ = fromGame.CopyToAsync(toServer).ContinueWith(t => server.Close());
            try
            {
                while ((count = await toServer.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    byte[] answer = new byte[count];
                    Array.Copy(buffer, answer, count);
                    Hand(held, () => fromGame.Write(answer, 0, answer.Length));
                }
            }
            catch (Exception) { }
            Hand(held, () => game.Close());
        }

        private static void Hand(bool held, Action toGame)
        {
            Interlocked.Increment(ref handing);
            if (held) Gate.Wait();
            try { toGame(); }
            catch (Exception) { }  // the game closed its end
            finally { Interlocked.Decrement(ref handing); }
        }
    }
}
