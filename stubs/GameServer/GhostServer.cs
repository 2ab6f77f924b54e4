// Stand-in for the game's server (not rebuilt): reads a batch of commands as the client's GhostServerProtocol
// writes it (one "command=NAME&key=value..." line a command, values escaped \92 \61 \38 \10 \59, the last line the
// hex alt checksum of the command lines; base64 of the XOR cipher per line under a URL with "/encrypted") and
// answers one line a command, "NAME;ERRORCODE;value;value..." (an error: "NAME;CODE;message"), from its own
// in-memory state: players, sessions, versions, nicknames, results and rankings, friends, groups, private tournaments,
// properties, profiles, achievement settings, the Facebook account each player connected; GhostServer.Economy.cs: the
// register data, inventories, competition calendars, ghosts and in-app purchase vouchers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using App.Configuration;
using App.Core;
using Networking;
using E = Networking.ClientCommand.ErrorCodes;

namespace GameServer
{
    public partial class GhostServer
    {
        private const string CipherKey = "CIPHER_KEY_PLACEHOLDER";

        public class Player
        {
            public int Id;
            public string Nick;
            public string Password;
            public string Email;
            public string Country = "AT";
            public int Location;
            public string Edition = string.Empty;  // the client edition that he registered with (none when seeded)
            public string FacebookId;
            public string FacebookName = string.Empty;
            public readonly List<string> Friends = new List<string>();
            public readonly Dictionary<string, string> Properties = new Dictionary<string, string>();
            public string Game;  // the game that newgame started, sent by sendgame in any of the player's sessions
            public readonly Dictionary<string, string> Profiles = new Dictionary<string, string>();
            /// <summary>The register form's fields as the client sent them (register, setregisterdata).</summary>
            public readonly Dictionary<string, string> RegisterData = new Dictionary<string, string>();
        }

        private class Group
        {
            public int Id;
            public string Name;
            public readonly List<Player> Members = new List<Player>();
        }

        private class Tournament
        {
            public int Id;
            public Player Owner;
            public int Track;
            public long StartMs;
            public int DurationSecs;
            public string Properties;
        }

        private class Session
        {
            public int Id;
            public Player Player;
            public int LastTimestamp;
            public bool IsNew;
        }

        private readonly object sync = new object();
        private readonly Dictionary<string, Player> players = new Dictionary<string, Player>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<int, Session> sessions = new Dictionary<int, Session>();
        // best time (ms) of each player, per "track,weather,raceclass"
        private readonly Dictionary<string, Dictionary<string, int>> results = new Dictionary<string, Dictionary<string, int>>();
        private readonly List<Group> groups = new List<Group>();
        // the games that a validator checked, by the id of the game's ghost (setcheckedgame's credit): a newer game has its own
        private readonly HashSet<int> checkedGames = new HashSet<int>();
        private readonly List<Tournament> tournaments = new List<Tournament>();
        private int nextPlayerId = 1000;
        private int nextSessionId = 1;
        private int nextGeneratedNick = 1;

        /// <summary>The lowest client version accepted (the middle part of "game.version.package"); 0 accepts all.</summary>
        public int RequiredVersion;

        /// <summary>The achievement settings that getachievementconfig answers: (id, level, weather, from frame, to frame).</summary>
        public readonly List<int[]> AchievementConfigs = new List<int[]>();

        /// <summary>How long (ms) the credit of a game that newgame starts is valid: the client sends achievements with it only
        /// while more than its race time maximum (660 s) is left.</summary>
        public int GameCreditMs = 900000;

        /// <summary>Every batch line received (plain), for a look at what the client sent.</summary>
        public readonly List<string> Received = new List<string>();

        /// <summary>The developers' profiles uploaded without a session (the profile exchange: DevProfileUpload), by name.</summary>
        public readonly Dictionary<string, string> ExchangeProfiles = new Dictionary<string, string>();

        /// <summary>The ad statistics (stats_iga) that the clients sent without a session, in order.</summary>
        public readonly List<string> IgaStats = new List<string>();

        /// <summary>Registers a player (as the register command does) with the password as the client sends it.</summary>
        public Player AddPlayer(string nick, string password)
        {
            var player = new Player { Id = nextPlayerId++, Nick = nick, Password = password, Email = nick + "@example.org" };
            players[nick] = player;
            return player;
        }

        public Player FindPlayer(string nick)
        {
            lock (sync)
            {
                Player player;
                return players.TryGetValue(nick ?? string.Empty, out player) ? player : null;
            }
        }

        public string Answer(string path, string body)
        {
            lock (sync)
            {
                bool encrypted = path.Contains("/encrypted");
                List<string> lines = body.Split('\n').Where(l => l.Length > 0).ToList();
                if (lines.Count == 0) return string.Empty; // no batch (a plain GET of the script, as the server check asks): nothing to answer
                if (encrypted) lines = lines.Select(Decrypt).ToList();
                string hash = lines.Count > 0 ? lines[lines.Count - 1] : string.Empty;
                lines.RemoveAt(lines.Count - 1 < 0 ? 0 : lines.Count - 1);
                Received.AddRange(lines);
                byte[] data = Encoding.UTF8.GetBytes(string.Concat(lines));
                byte[] digest;
                HashUtility.ComputeAltChecksum(out digest, data, data.Length);
                bool hashOk = string.Concat(digest.Select(b => b.ToString("x2"))) == hash;

                Session session = null;
                var answers = new List<string>();
                foreach (string line in lines)
                {
                    Dictionary<string, string> args = Decode(line);
                    string name = Arg(args, "command");
                    string answer = hashOk ? Run(name, args, ref session) : Error(name, E.ERROR_WRONGPACKETHASH, "packet hash wrong");
                    answers.Add(answer);
                }
                string response = string.Join("\n", answers);
                if (encrypted)
                    response = Convert.ToBase64String(new XorCipher(Encoding.ASCII.GetBytes(CipherKey)).Encrypt(Encoding.UTF8.GetBytes(response), 0));
                return response;
            }
        }

        private static string Decrypt(string line)
        {
            byte[] data = new XorCipher(Encoding.ASCII.GetBytes(CipherKey)).Decrypt(Convert.FromBase64String(line), 0);
            return Encoding.UTF8.GetString(data);
        }

        private static Dictionary<string, string> Decode(string line)
        {
            var args = new Dictionary<string, string>();
            foreach (string pair in line.Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq < 0) continue;
                args[Unescape(pair.Substring(0, eq))] = Unescape(pair.Substring(eq + 1));
            }
            return args;
        }

        private static string Unescape(string s)
        {
            return s.Replace("\\61", "=").Replace("\\38", "&").Replace("\\10", "\n").Replace("\\59", ";").Replace("\\92", "\\");
        }

        private static string Escape(string s)
        {
            return s.Replace("\\", "\\92").Replace("=", "\\61").Replace("&", "\\38").Replace("\n", "\\10").Replace(";", "\\59");
        }

        private static string Arg(Dictionary<string, string> args, string key)
        {
            string value;
            return args.TryGetValue(key, out value) ? value : string.Empty;
        }

        private static int IntArg(Dictionary<string, string> args, string key)
        {
            int value;
            return int.TryParse(Arg(args, key), out value) ? value : 0;
        }

        private static string Ok(string name, params object[] values)
        {
            return name + ";0" + string.Concat(values.Select(v => ";" + Escape(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture))));
        }

        private static string Error(string name, E code, string message)
        {
            return name + ";" + (int)code + ";" + Escape(message);
        }

        private static long NowMs()
        {
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
        }

        private string Run(string name, Dictionary<string, string> args, ref Session session)
        {
            switch (name)
            {
                case "authorize": return Authorize(args, ref session);
                case "login": return Login(args, ref session);
                case "register": return Register(args);
                case "namegenerator": return Ok(name, FreeNick());
                case "getservertime": return Ok(name, NowMs());
                case "getcountry": return Ok(name, session != null && session.Player != null ? session.Player.Country : "AT");
                case "findplayers": return FindPlayers(args);
                case "getworldcupleaders": return Ok(name, "(" + string.Join(",", Leaders()) + ")");
                case "queryplayers": return QueryPlayers(args);
                case "errorproducer": return Error(name, (E)IntArg(args, "errorcode"), "error " + IntArg(args, "errorcode") + " as asked");
                case "registerinstallationdevice": return RegisterInstallationDevice(args);
                case "getinventory": return GetInventory(args);
                case "setinventory": return SetInventory(args);
                case "virtualpurchase": return VirtualPurchase(args);
                case "getcompetitioncalendar": return GetCompetitionCalendar(args);
                case "getachievementconfig":  // the achievements screen asks a guest's too, without a login (AddOfflineCommand)
                    return Ok(name, string.Concat(AchievementConfigs.Select(c => "(" + string.Join(",", c) + ")")));
                case "stats_iga": IgaStats.Add(Arg(args, "data")); return Ok(name);
                case "uploadprofile":
                    if (session != null && session.Player != null) break;
                    ExchangeProfiles[Arg(args, "name")] = Arg(args, "data");
                    return Ok(name);
            }
            if (session == null || session.Player == null)
                return Error(name, E.ERROR_NOTLOGGEDIN, "not logged in");
            Player me = session.Player;
            switch (name)
            {
                case "newgame":
                    me.Game = ResultKey(args);
                    issuedCredits.Add(session.Id * 100 + 1);
                    return Ok(name, session.Id * 100 + 1, GameCreditMs);  // the credit and how long it is valid (milliseconds)
                case "sendgame":
                    return SendGame(session, args);
                case "setfriend":
                    return SetFriend(me, args);
                case "getfriends":
                    return Ok(name, RankingList(Key(args), int.MaxValue, me.Friends), "()");
                case "getranking":
                    return Ranking(me, args);
                case "getuncheckedgames":
                    return UncheckedGames(args);
                case "setcheckedgame":  // the validator's verdict on a player's game: a disqualified one (level -1) leaves the ranking
                    checkedGames.Add(IntArg(args, "credit"));
                    if (IntArg(args, "level") < 0 && results.ContainsKey(Key(args))) results[Key(args)].Remove(Arg(args, "nick"));
                    return Ok(name);
                case "startqualifyingmode":  // no message of the day: the qualification goes on
                    return Ok(name, string.Empty, string.Empty);
                case "starttournamentmode":
                    return StartTournamentMode(me, args);
                case "getbestrank":
                    return Ok(name, BestRank(me.Nick));
                case "getlocation":
                    return Ok(name, me.Location);
                case "setlocation":
                    me.Location = IntArg(args, "locationid");
                    return Ok(name);
                case "setproperty":
                    me.Properties[Arg(args, "name").ToLowerInvariant()] = Arg(args, "value");
                    return Ok(name);
                case "getproperty":
                    return Ok(name, me.Properties.Where(p => Arg(args, "name") == string.Empty || p.Key == Arg(args, "name").ToLowerInvariant())
                        .Select(p => "(" + p.Key + "," + p.Value + ")").Cast<object>().ToArray());
                case "creategroup":
                    return CreateGroup(me, args);
                case "getgroup":
                    return GetGroup(me, args);
                case "setgroupplayer":
                    return SetGroupPlayer(me, args);
                case "createprivatetournament":
                    var created = new Tournament { Id = 500 + tournaments.Count, Owner = me, Track = IntArg(args, "tournamentid"), StartMs = long.Parse(Arg(args, "starttime")), DurationSecs = IntArg(args, "duration"), Properties = Arg(args, "properties") };
                    tournaments.Add(created);
                    return Ok(name, created.Id);
                case "deleteprivatetournament":
                    return tournaments.RemoveAll(t => t.Id == IntArg(args, "ptid") && t.Owner == me) > 0
                        ? Ok(name) : Error(name, E.ERROR_PRIVATETOURNAMENT_ILLEGAL, "no such tournament of yours");
                case "getprivatetournaments":
                    return Ok(name, "(" + NowMs() + ")", "(" + string.Join(",", tournaments.Select(TournamentEntry)) + ")");
                case "facebookconnect":
                    me.FacebookId = Arg(args, "fbid");
                    me.FacebookName = Arg(args, "fbname");
                    return Ok(name);
                case "updatefriendranking":
                    // the players behind the Facebook ids (the player's own first, then his app friends'), ranked on the track
                    string[] fbIds = Arg(args, "fbfriends").Trim('(', ')').Split(',');
                    List<string> fbPlayers = players.Values.Where(p => p.FacebookId != null && fbIds.Contains(p.FacebookId)).Select(p => p.Nick).ToList();
                    string fbRanking = RankingList(GhostKey(args), int.MaxValue, fbPlayers);
                    return Ok(name, fbRanking, fbRanking, fbPlayers.Count);  // the friends, the opponents (the same players), their count
                case "getplayersbyfbid":
                    return Ok(name, "(" + string.Join(",", players.Values.Where(p => p.FacebookId != null && p.FacebookId == Arg(args, "fbid")).Select(p => p.Nick)) + ")");
                case "uploadprofile":
                    me.Profiles[Arg(args, "name")] = Arg(args, "data");
                    return Ok(name);
                case "getregisterdata":
                    return GetRegisterData(me);
                case "setregisterdata":
                    return SetRegisterData(me, args);
                case "getghost":
                case "getghostpreview":
                    return GetGhost(name, me, args);
                case "getmultighosts":
                    return GetMultiGhosts(me, args);
            }
            string achievementAnswer = RunAchievements(name, args, me);
            if (achievementAnswer != null) return achievementAnswer;
            string duelAnswer = RunDuel(name, args, me);
            if (duelAnswer != null) return duelAnswer;
            return Error(name, E.ERROR_UNKNOWNCOMMAND, "unknown command " + name);
        }

        private string CheckVersion(Dictionary<string, string> args)
        {
            string[] parts = Arg(args, "versionhash").Split('.');
            int version;
            if (RequiredVersion > 0 && (parts.Length < 2 || !int.TryParse(parts[1], out version) || version < RequiredVersion))
                return "client version " + Arg(args, "versionhash") + " is too old, " + RequiredVersion + " required";
            return null;
        }

        private string Authorize(Dictionary<string, string> args, ref Session session)
        {
            const string name = "authorize";
            int sessionId = IntArg(args, "sessionid");
            int timestamp = IntArg(args, "timestamp");
            if (sessionId == 0)
            {
                string versionError = CheckVersion(args);
                if (versionError != null) return Error(name, E.ERROR_INVALIDVERSION, versionError);
                string nick = Arg(args, "nickname");
                Player player = null;
                if (nick.Length > 0)
                {
                    player = FindPlayer(nick);
                    if (player == null) return Error(name, E.ERROR_AUTHORIZEFAILED, "unknown player " + nick);
                    if (player.Password != Arg(args, "password")) return Error(name, E.ERROR_WRONGPASSWORD, "wrong password");
                }
                var created = new Session { Id = nextSessionId++, Player = player, LastTimestamp = timestamp };
                sessions[created.Id] = created;
                return Error(name, E.ERROR_NEWSESSIONID, created.Id.ToString());
            }
            Session known;
            if (!sessions.TryGetValue(sessionId, out known)) return Error(name, E.ERROR_NOTAUTHORIZED, "no such session");
            if (timestamp <= known.LastTimestamp) return Error(name, E.ERROR_ILLEGALTIMESTAMP, "old request");
            known.LastTimestamp = timestamp;
            session = known;
            string token = known.Player != null ? known.Player.Nick : string.Empty;
            bool isNew = known.IsNew;
            known.IsNew = false;
            // after the token: the player's social account as the client keeps it in its profile (social id, network
            // type 2 = Facebook or -1 = none, base64 name)
            Player social = known.Player;
            bool facebook = social != null && !string.IsNullOrEmpty(social.FacebookId);
            return Ok(name, isNew ? 1 : 0, token, facebook ? social.FacebookId : string.Empty, facebook ? 2 : -1, facebook ? social.FacebookName : string.Empty);
        }

        private string Login(Dictionary<string, string> args, ref Session session)
        {
            string versionError = CheckVersion(args);
            if (versionError != null) return Error("login", E.ERROR_INVALIDVERSION, versionError);
            Player player = FindPlayer(Arg(args, "nick"));
            if (player == null) return Error("login", E.ERROR_PLAYERNOTFOUND, "unknown player " + Arg(args, "nick"));
            if (player.Password != Arg(args, "password")) return Error("login", E.ERROR_WRONGPASSWORD, "wrong password");
            session = new Session { Id = nextSessionId++, Player = player };
            sessions[session.Id] = session;
            return Ok("login", "welcome " + player.Nick, string.Empty, 0, player.Nick, player.Id);
        }

        private string Register(Dictionary<string, string> args)
        {
            const string name = "register";
            string nick = Arg(args, "nick");
            if (nick.Length < 3 || nick.Any(c => !char.IsLetterOrDigit(c) && c != '_' && c != '-'))
                return Error(name, E.ERROR_REG_NICK, "nickname not allowed");
            if (FindPlayer(nick) != null) return Error(name, E.ERROR_REG_NICKNAMEEXISTS, "nickname " + nick + " is taken");
            if (Arg(args, "pass").Length == 0 && Arg(args, "fbid").Length == 0) return Error(name, E.ERROR_REG_PASSWORD, "password missing");
            var player = new Player { Id = nextPlayerId++, Nick = nick, Password = Arg(args, "pass"), Email = Arg(args, "email") };
            if (IntArg(args, "fk_country") > 0) player.Country = Arg(args, "fk_country");
            player.Location = IntArg(args, "location");
            player.Edition = Arg(args, "clientedition");
            KeepRegisterData(player, args);
            players[nick] = player;
            return Ok(name, player.Id);
        }

        private string FreeNick()
        {
            string nick;
            do nick = "Skier" + nextGeneratedNick++; while (players.ContainsKey(nick));
            return nick;
        }

        private string FindPlayers(Dictionary<string, string> args)
        {
            string pattern = Arg(args, "pattern");
            if (pattern.Length < 3) return Error("findplayers", E.ERROR_PATTERN_TOO_SHORT, "pattern too short");
            var found = players.Values.Where(p => p.Nick.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderBy(p => p.Nick).Select(p => "(" + p.Id + "," + p.Nick + ")");
            return Ok("findplayers", "(" + string.Join(",", found) + ")");
        }

        private static string Key(Dictionary<string, string> args)
        {
            return IntArg(args, "track") + "," + IntArg(args, "weather") + "," + IntArg(args, "raceclass");
        }

        /// <summary>The key of the results that a game or ranking names: its calendar tournament's, else its track's.</summary>
        private static string ResultKey(Dictionary<string, string> args)
        {
            return args.ContainsKey("tournamentid") ? TournamentKey(IntArg(args, "tournamentid")) : Key(args);
        }

        private string SendGame(Session session, Dictionary<string, string> args)
        {
            if (session.Player.Game == null) return Error("sendgame", E.ERROR_INVALID_STATE, "no game started");
            int time = IntArg(args, "time");
            Dictionary<string, int> best;
            if (!results.TryGetValue(session.Player.Game, out best)) results[session.Player.Game] = best = new Dictionary<string, int>();
            int old;
            bool improved = !best.TryGetValue(session.Player.Nick, out old) || time < old;
            if (improved)
            {
                best[session.Player.Nick] = time;
                KeepGhost(session.Player.Game, session.Player.Nick, Arg(args, "data"));
            }
            // the calendar's tournaments that the game's track, weather and game mode qualify for and the player qualified for now
            // (getrankinfo's promoted)
            List<int> qualified = calendars.Values.SelectMany(c => c).Where(t => !t.IsQualifier && t.TrackId + "," + t.WeatherId + "," + t.RaceClass == session.Player.Game
                && Qualifiers(t).Any(r => r.Key == session.Player.Nick)).Select(t => t.Id).ToList();
            session.Player.Game = null;
            // bonus code (none), the count of qualification messages (none), the best-time message, the status list (none), the
            // tournaments that the run qualified for
            return Ok("sendgame", string.Empty, 0, improved ? "new best time" : string.Empty, string.Empty,
                qualified.Count > 0 ? "(" + string.Join(",", qualified) + ")" : string.Empty);
        }

        /// <summary>The player's best place over the rankings that hold him, in percent of its runs (first of four: 25); 100 with none.</summary>
        private int BestRank(string nick)
        {
            int best = 100;
            foreach (Dictionary<string, int> ranking in results.Values.Where(r => r.ContainsKey(nick)))
                best = Math.Min(best, (ranking.Values.Count(t => t < ranking[nick]) + 1) * 100 / ranking.Count);
            return best;
        }

        /// <summary>The track's games that no validator checked yet, fastest first, at most maxquantity: one value each,
        /// "nick,time,level,game data,quantity" (level: the ghost's id, which setcheckedgame's credit names; quantity: its place in the list).</summary>
        private string UncheckedGames(Dictionary<string, string> args)
        {
            List<KeyValuePair<string, int>> runs = GhostRuns(Key(args)).Where(r => !checkedGames.Contains(ghosts[Key(args)][r.Key].Id)).ToList();
            return Ok("getuncheckedgames", runs.Take(IntArg(args, "maxquantity")).Select((r, i) =>
                r.Key + "," + r.Value + "," + ghosts[Key(args)][r.Key].Id + "," + ghosts[Key(args)][r.Key].Data + "," + (i + 1)).Cast<object>().ToArray());
        }

        /// <summary>The ranking of the player's location, then the international one (which the finish screen shows first), on the
        /// track or of the calendar tournament.</summary>
        private string Ranking(Player me, Dictionary<string, string> args)
        {
            Dictionary<string, int> best;
            results.TryGetValue(ResultKey(args), out best);
            List<string> local = (best ?? new Dictionary<string, int>()).Keys.Where(n => FindPlayer(n).Location == me.Location).ToList();
            return Ok("getranking", RankingList(ResultKey(args), IntArg(args, "maxquantity"), local), RankingList(ResultKey(args), IntArg(args, "maxquantity"), null));
        }

        /// <summary>"((place,nick,time,0,edition,0,0,,location),...)" by time, fastest first (place 0 without a time); only the given nicks when a list is given.</summary>
        private string RankingList(string key, int max, List<string> only)
        {
            Dictionary<string, int> best;
            results.TryGetValue(key, out best);
            IEnumerable<KeyValuePair<string, int>> rows = best ?? new Dictionary<string, int>();
            if (only != null)
                rows = only.Select(n => new KeyValuePair<string, int>(n, best != null && best.ContainsKey(n) ? best[n] : 0));
            var entries = rows.OrderBy(r => r.Value == 0 ? int.MaxValue : r.Value).Take(max <= 0 ? int.MaxValue : max)
                .Select((r, i) => { Player p = FindPlayer(r.Key); return "(" + (r.Value == 0 ? 0 : i + 1) + "," + p.Nick + "," + r.Value + ",0," + p.Edition + ",0,0,," + p.Location + ")"; });
            return "(" + string.Join(",", entries) + ")";
        }

        private string CreateGroup(Player me, Dictionary<string, string> args)
        {
            string groupName = Encoding.UTF8.GetString(Convert.FromBase64String(Arg(args, "groupname")));
            if (groups.Any(g => g.Name == groupName)) return Error("creategroup", E.ERROR_GROUP_EXISTS, "group " + groupName + " exists");
            if (groups.Any(g => g.Members.Contains(me))) return Error("creategroup", E.ERROR_INVALID_GROUP_ACTION, "already in a group");
            var group = new Group { Id = 700 + groups.Count, Name = groupName };
            group.Members.Add(me);
            groups.Add(group);
            return Ok("creategroup", group.Id);
        }

        /// <summary>"(groupid)" and the members "((id,nick,base64 group name,role),...)"; each member has role 1.</summary>
        private string GetGroup(Player me, Dictionary<string, string> args)
        {
            Group group = groups.FirstOrDefault(g => g.Members.Contains(me));
            // a group of a type (the friend duels' web and private groups) that the player has none of is empty
            if (group == null && args.ContainsKey("type")) return Ok("getgroup", "(0)", "()");
            if (group == null) return Error("getgroup", E.ERROR_NO_GROUP, "not in a group");
            string name64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(group.Name));
            var members = group.Members.Select(p => "(" + p.Id + "," + p.Nick + "," + name64 + ",1)");
            return Ok("getgroup", "(" + group.Id + ")", "(" + string.Join(",", members) + ")");
        }

        /// <summary>The group of the id (else the player's own, else a new one in his name) takes in the player of the nick
        /// ("immediate", "invite", "accept") or lets him go (the other actions).</summary>
        private string SetGroupPlayer(Player me, Dictionary<string, string> args)
        {
            Player player = FindPlayer(Arg(args, "nick"));
            if (player == null) return Error("setgroupplayer", E.ERROR_PLAYERNOTFOUND, "no player " + Arg(args, "nick"));
            Group group = groups.FirstOrDefault(g => g.Id == IntArg(args, "groupid")) ?? groups.FirstOrDefault(g => g.Members.Contains(me));
            if (group == null)
            {
                group = new Group { Id = 700 + groups.Count, Name = me.Nick };
                group.Members.Add(me);
                groups.Add(group);
            }
            group.Members.Remove(player);
            if (new[] { "immediate", "invite", "accept" }.Contains(Arg(args, "action"))) group.Members.Add(player);
            return Ok("setgroupplayer");
        }

        /// <summary>"(track,owner,players,id,start ms,status,base64 of ((1,duration s),(3,properties)))"; status 1 while it runs.</summary>
        private static string TournamentEntry(Tournament t)
        {
            long now = NowMs();
            int status = now < t.StartMs ? 0 : now < t.StartMs + t.DurationSecs * 1000L ? 1 : 2;
            string attributes = "((1," + t.DurationSecs + "),(3," + t.Properties + "))";
            return "(" + t.Track + "," + t.Owner.Nick + ",1," + t.Id + "," + t.StartMs + "," + status + "," + Convert.ToBase64String(Encoding.UTF8.GetBytes(attributes)) + ")";
        }

        /// <summary>The players with the most first places over all rankings.</summary>
        private IEnumerable<string> Leaders()
        {
            return results.Values.Where(r => r.Count > 0).Select(r => r.OrderBy(e => e.Value).First().Key)
                .GroupBy(n => n).OrderByDescending(g => g.Count()).ThenBy(g => g.Key).Select(g => g.Key);
        }

        /// <summary>The players whose nick holds the pattern, with their time on the track: "(..),(..)" and an empty second field.</summary>
        private string QueryPlayers(Dictionary<string, string> args)
        {
            string key = IntArg(args, "trackid") + "," + IntArg(args, "weatherid") + "," + IntArg(args, "raceclass");
            List<string> nicks = players.Values.Where(p => p.Nick.IndexOf(Arg(args, "pattern"), StringComparison.OrdinalIgnoreCase) >= 0).Select(p => p.Nick).ToList();
            string list = RankingList(key, int.MaxValue, nicks);
            return Ok("queryplayers", list.Substring(1, list.Length - 2), string.Empty);
        }

        private string SetFriend(Player me, Dictionary<string, string> args)
        {
            Player friend = FindPlayer(Arg(args, "nick"));
            if (friend == null || friend == me) return Error("setfriend", E.ERROR_PLAYERNOTFOUND, "no player " + Arg(args, "nick"));
            bool already = me.Friends.Remove(friend.Nick);
            if (IntArg(args, "active") == 1) me.Friends.Add(friend.Nick);
            return Ok("setfriend", "(" + (already ? 1 : 0) + ")"); // the client reads 1 as "already friends"
        }
    }
}
