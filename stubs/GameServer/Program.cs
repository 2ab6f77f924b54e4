// Stand-in for the game's server (not rebuilt): the console start of GameServerHost.
using System;
using System.Linq;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        /// <summary>dotnet run --project stubs/GameServer -- [--port N] [--version N] [--credit MS] [--player NICK PASSWORD]...
        /// [--qualifier EDITION,TRACK,DAYS[,RACECLASS[,WEATHER]]] [--tournament EDITION,TRACK,DAYS,QUALIFIED[,RACECLASS[,WEATHER]]] (--credit: how long the credit of a new game is valid, 900000 unless given;
        /// --player: a registered player, the password as typed into the login screen;
        /// --qualifier: a qualifier of the edition's calendar on the track (its id from the assets' AppSectionTracks.xml), starting
        /// in DAYS days, for a day, of the game mode RACECLASS, 1 unless given, in the WEATHER, 0 (sun) unless given;
        /// --tournament EDITION,TRACK,DAYS,QUALIFIED[,RACECLASS[,WEATHER]]: a tournament of the edition's calendar on the track, as a
        /// qualifier is given, open to the first QUALIFIED places of the qualifier's ranking on the track (its weather and game mode);
        /// --duel NICK,TRACK,TIMEMS: a public duel game of that registered player waiting in the pool for an opponent;
        /// --friendduel NICK,FRIEND,TIMEMS[,FRIENDTIMEMS]: a friend duel that NICK opened against FRIEND with a sent game, decided
        /// by FRIEND's game when its time is given;
        /// --facebook NICK,FBID,NAME: the Facebook account that the registered player connected, on another device;
        /// --newversion main|BUNDLE: a later build in the version history: the main bundle changed (mandatory), or a newer
        /// revision of the bundle)</summary>
        public static int Main(string[] args)
        {
            int port = 8770;
            var server = new GhostServer();
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                if (args[i] == "--version") server.RequiredVersion = int.Parse(args[i + 1]);
                if (args[i] == "--credit") server.GameCreditMs = int.Parse(args[i + 1]);
                if (args[i] == "--player" && i + 2 < args.Length) server.AddPlayer(args[i + 1], App.Core.Global.EncodeValue(args[i + 2]));
                if (args[i] == "--duel")
                {
                    string[] d = args[i + 1].Split(',');
                    server.AddDuelGame(server.FindPlayer(d[0]), int.Parse(d[1]), int.Parse(d[2]));
                }
                if (args[i] == "--friendduel")
                {
                    string[] d = args[i + 1].Split(',');
                    server.AddFriendDuel(server.FindPlayer(d[0]), server.FindPlayer(d[1]), int.Parse(d[2]), d.Length > 3 ? int.Parse(d[3]) : 0);
                }
                // --game NICK,TRACK,TIMEMS,DATA: a game that the registered player sent on the track (its id), with that time and
                // the data of a sent game, as the sendgame line of the Player's log carries it
                if (args[i] == "--game")
                {
                    string[] g = args[i + 1].Split(',');
                    server.AddGame(server.FindPlayer(g[0]), int.Parse(g[1]), int.Parse(g[2]), g[3]);
                }
                if (args[i] == "--facebook")
                {
                    string[] f = args[i + 1].Split(',');
                    GhostServer.Player player = server.FindPlayer(f[0]);
                    player.FacebookId = f[1];
                    player.FacebookName = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(f[2]));
                }
                if (args[i] == "--qualifier" || args[i] == "--tournament")
                {
                    bool qualifier = args[i] == "--qualifier";
                    string[] q = args[i + 1].Split(',');
                    int qualified = qualifier ? 0 : int.Parse(q[3]);
                    if (!qualifier) q = q.Where((value, n) => n != 3).ToArray();  // the rest as a qualifier's
                    DateTime start = DateTime.UtcNow.AddDays(double.Parse(q[2], System.Globalization.CultureInfo.InvariantCulture));
                    int track = System.Xml.Linq.XDocument.Load(UnityEngine.Application.dataPath + "/Resources/__PRECACHED_BUNDLES__/AppConfig/AppSectionTracks.xml")
                        .Descendants("Track").Where(t => (string)t.Attribute("Name") == q[1]).Select(t => (int)t.Attribute("Id")).First();
                    server.AddCalendarTrack(q[0], track, q.Length > 4 ? int.Parse(q[4]) : 0, q.Length > 3 ? int.Parse(q[3]) : 1, qualifier, start, start.AddDays(1), q[1], qualified);
                }
            }
            using (var host = new GameServerHost(server, port))
            {
                for (int i = 0; i + 1 < args.Length; i++)
                    if (args[i] == "--newversion") host.Updates.NewVersions.Add(args[i + 1]);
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
