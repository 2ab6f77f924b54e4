// Stand-in for the game's server (not rebuilt): the console start of GameServerHost.
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        /// <summary>dotnet run --project stubs/GameServer -- [--port N] [--version N] [--player NICK PASSWORD]...
        /// [--qualifier EDITION,TRACK,DAYS[,RACECLASS[,TRACKID]]] (--player: a registered player, the password as typed into the login screen;
        /// --qualifier: a qualifier of the edition's calendar on the track, starting in DAYS days, for a day, of the game mode RACECLASS, 1 unless given, on the track id TRACKID, 1 unless given;
        /// --duel NICK,TRACK,TIMEMS: a public duel game of that registered player waiting in the pool for an opponent;
        /// --friendduel NICK,FRIEND,TIMEMS: a friend duel that NICK opened against FRIEND with a sent game;
        /// --facebook NICK,FBID,NAME: the Facebook account that the registered player connected, on another device)</summary>
        public static int Main(string[] args)
        {
            int port = 8770;
            var server = new GhostServer();
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                if (args[i] == "--version") server.RequiredVersion = int.Parse(args[i + 1]);
                if (args[i] == "--player" && i + 2 < args.Length) server.AddPlayer(args[i + 1], App.Core.Global.EncodeValue(args[i + 2]));
                if (args[i] == "--duel")
                {
                    string[] d = args[i + 1].Split(',');
                    server.AddDuelGame(server.FindPlayer(d[0]), int.Parse(d[1]), int.Parse(d[2]));
                }
                if (args[i] == "--friendduel")
                {
                    string[] d = args[i + 1].Split(',');
                    server.AddFriendDuel(server.FindPlayer(d[0]), server.FindPlayer(d[1]), int.Parse(d[2]));
                }
                if (args[i] == "--facebook")
                {
                    string[] f = args[i + 1].Split(',');
                    GhostServer.Player player = server.FindPlayer(f[0]);
                    player.FacebookId = f[1];
                    player.FacebookName = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(f[2]));
                }
                if (args[i] == "--qualifier")
                {
                    string[] q = args[i + 1].Split(',');
                    DateTime start = DateTime.UtcNow.AddDays(double.Parse(q[2], System.Globalization.CultureInfo.InvariantCulture));
                    server.AddCalendarTrack(q[0], q.Length > 4 ? int.Parse(q[4]) : 1, 1, q.Length > 3 ? int.Parse(q[3]) : 1, true, start, start.AddDays(1), q[1]);
                }
            }
            using (var host = new GameServerHost(server, port))
            {
                host.Log = Console.WriteLine;
                Console.WriteLine("game server stand-in listening on http://127.0.0.1:" + host.Port + "/");
                var quit = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
                quit.WaitOne();
            }
            return 0;
        }
    }
}
