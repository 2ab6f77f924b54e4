// Stand-in for the game's server (not rebuilt), its duels: public duels against a pool of other players' sent games
// (acquireduel, sendduel, getduelranking) and friend duels (friendduelchallenge, sendfriendduel, getfriendduels,
// acceptfriendduel, getfriendduel, getfriendduelstats, getnuminvitations), answered from the duels it holds.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using E = Networking.ClientCommand.ErrorCodes;

namespace GameServer
{
    public partial class GhostServer
    {
        /// <summary>A raced game of a duel: its player, track, weather and race class, the game stream and time (ms).</summary>
        public class DuelGame
        {
            public int Id;
            public Player Owner;
            public int Track;
            public int Weather;
            public int RaceClass;
            public string Stream = string.Empty;
            public int TimeMs;
        }

        private class FriendDuel
        {
            public int Id;
            public Player Challenger;
            public Player Challenged;
            public int Track;
            public int Weather;
            public int RaceClass;
            public DuelGame ChallengerGame;
            public DuelGame ChallengedGame;
            public Player Winner;
        }

        /// <summary>The tracks that new friend duels are run on (in turn).</summary>
        public readonly List<int> DuelTracks = new List<int> { 1 };

        /// <summary>How long (ms) the credit of an acquired or challenged duel game is valid.</summary>
        public int DuelCreditMs = 600000;

        /// <summary>The public duel games waiting for an opponent (each sendduel adds the sender's game).</summary>
        public readonly List<DuelGame> DuelPool = new List<DuelGame>();

        private readonly Dictionary<int, DuelGame> acquiredDuels = new Dictionary<int, DuelGame>();
        private readonly Dictionary<string, int> publicDuelWins = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private readonly List<FriendDuel> friendDuels = new List<FriendDuel>();
        private int nextDuelId = 9000;

        /// <summary>Puts a sent public duel game of the player (without a game stream) into the pool.</summary>
        public DuelGame AddDuelGame(Player owner, int track, int timeMs)
        {
            lock (sync)
            {
                var game = new DuelGame { Id = nextDuelId++, Owner = owner, Track = track, TimeMs = timeMs };
                DuelPool.Add(game);
                if (!publicDuelWins.ContainsKey(owner.Nick)) publicDuelWins[owner.Nick] = 0;
                return game;
            }
        }

        /// <summary>A friend duel that the challenger opened against the challenged with a sent game (without a game stream),
        /// decided by the challenged's game when its time is given.</summary>
        public void AddFriendDuel(Player challenger, Player challenged, int timeMs, int challengedTimeMs = 0)
        {
            lock (sync)
            {
                var duel = new FriendDuel { Id = nextDuelId++, Challenger = challenger, Challenged = challenged, Track = DuelTracks[friendDuels.Count % DuelTracks.Count] };
                duel.ChallengerGame = new DuelGame { Id = nextDuelId++, Owner = challenger, Track = duel.Track, TimeMs = timeMs };
                if (challengedTimeMs > 0) Decide(duel, new DuelGame { Id = nextDuelId++, Owner = challenged, Track = duel.Track, TimeMs = challengedTimeMs });
                friendDuels.Add(duel);
            }
        }

        private string RunDuel(string name, Dictionary<string, string> args, Player me)
        {
            switch (name)
            {
                case "acquireduel": return AcquireDuel(me);
                case "sendduel": return SendDuel(me, args);
                case "getduelranking": return DuelRanking(IntArg(args, "maxquantity"));
                case "friendduelchallenge": return FriendDuelChallenge(me, args);
                case "sendfriendduel": return SendFriendDuel(me, args);
                case "getfriendduels": return Ok(name, "(" + string.Join(",", friendDuels.Where(d => d.ChallengerGame != null && (d.Challenger == me || d.Challenged == me)).Select(FriendDuelEntry)) + ")");
                case "acceptfriendduel": return AcceptFriendDuel(me, args);
                case "getfriendduel": return GetFriendDuel(me, args);
                case "getfriendduelstats": return FriendDuelStats(me, args);
                case "getnuminvitations": // the open friend duels challenging this player (the challenger's game sent, not yet raced)
                    return Ok(name, friendDuels.Count(d => d.Challenged == me && d.ChallengerGame != null && d.ChallengedGame == null));
            }
            return null;
        }

        private static int TimeOf(string result)
        {
            // "(token,time ms)"
            string[] parts = result.Trim('(', ')').Split(',');
            int time;
            return parts.Length > 1 && int.TryParse(parts[1], out time) ? time : 0;
        }

        /// <summary>"(place,nick,edition,location,language,base64 message,score,public duel wins)": the place by public duel wins.</summary>
        private string DuelRecord(Player p)
        {
            int wins;
            publicDuelWins.TryGetValue(p.Nick, out wins);
            return "(" + (publicDuelWins.Count(w => w.Value > wins) + 1) + "," + p.Nick + "," + p.Edition + "," + p.Location + ",en," + Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Empty)) + "," + wins + "," + wins + ")";
        }

        /// <summary>"(nick,edition,location,language,message)".</summary>
        private static string FriendRecord(Player p)
        {
            return "(" + p.Nick + "," + p.Edition + "," + p.Location + ",en,)";
        }

        private string AcquireDuel(Player me)
        {
            DuelGame game = DuelPool.LastOrDefault(g => g.Owner != me);
            if (game == null) return Error("acquireduel", E.ERROR_INVALID_STATE, "no duel waiting");
            DuelPool.Remove(game);
            int id = nextDuelId++;
            acquiredDuels[id] = game;
            // the duel's credit (its game) and the time (ms) that it is valid
            return Ok("acquireduel", id, game.Track, game.Weather, game.RaceClass, "(" + game.Id + "," + game.TimeMs + ")", game.Id, game.Stream, id, DuelCreditMs, DuelRecord(game.Owner), DuelRecord(me));
        }

        private string SendDuel(Player me, Dictionary<string, string> args)
        {
            DuelGame opponent;
            if (!acquiredDuels.TryGetValue(IntArg(args, "poolid"), out opponent)) return Error("sendduel", E.ERROR_INVALID_STATE, "no such duel");
            acquiredDuels.Remove(IntArg(args, "poolid"));
            int time = TimeOf(Arg(args, "result"));
            bool won = time > 0 && (opponent.TimeMs <= 0 || time < opponent.TimeMs);
            Player winner = won ? me : opponent.Owner;
            int wins;
            publicDuelWins.TryGetValue(winner.Nick, out wins);
            publicDuelWins[winner.Nick] = wins + 1;
            if (!publicDuelWins.ContainsKey(me.Nick)) publicDuelWins[me.Nick] = 0;
            DuelPool.Add(new DuelGame { Id = nextDuelId++, Owner = me, Track = opponent.Track, Weather = opponent.Weather, RaceClass = opponent.RaceClass, Stream = Arg(args, "gamestream"), TimeMs = time });
            return Ok("sendduel", won ? 1 : 0);  // the client reads whether the sender won the duel
        }

        /// <summary>The players by public duel wins ("rec,rec", most wins first) and the leaders (the best three).</summary>
        private string DuelRanking(int max)
        {
            var ranked = publicDuelWins.OrderByDescending(w => w.Value).ThenBy(w => w.Key).Select(w => FindPlayer(w.Key)).Where(p => p != null).ToList();
            return Ok("getduelranking", string.Join(",", ranked.Take(max <= 0 ? int.MaxValue : max).Select(DuelRecord)), string.Join(",", ranked.Take(3).Select(DuelRecord)));
        }

        private string FriendDuelChallenge(Player me, Dictionary<string, string> args)
        {
            Player friend = FindPlayer(Arg(args, "friendnick"));
            if (friend == null || friend == me) return Error("friendduelchallenge", E.ERROR_PLAYERNOTFOUND, "no player " + Arg(args, "friendnick"));
            var duel = new FriendDuel { Id = nextDuelId++, Challenger = me, Challenged = friend, Track = DuelTracks[friendDuels.Count % DuelTracks.Count] };
            friendDuels.Add(duel);
            return Ok("friendduelchallenge", duel.Id, duel.Track, duel.Weather, duel.RaceClass, duel.Id, DuelCreditMs);
        }

        private FriendDuel FindFriendDuel(Player me, Dictionary<string, string> args)
        {
            return friendDuels.FirstOrDefault(d => d.Id == IntArg(args, "friendduelid") && (d.Challenger == me || d.Challenged == me));
        }

        /// <summary>A game of a friend duel: the challenger's opens it, the challenged's (or a surrender) decides it.</summary>
        private string SendFriendDuel(Player me, Dictionary<string, string> args)
        {
            const string name = "sendfriendduel";
            FriendDuel duel = FindFriendDuel(me, args);
            if (duel == null) return Error(name, E.ERROR_INVALID_STATE, "no such friend duel");
            bool surrender = Arg(args, "surrender") == "1";
            var game = new DuelGame { Id = nextDuelId++, Owner = me, Track = duel.Track, Weather = duel.Weather, RaceClass = duel.RaceClass, Stream = Arg(args, "gamestream"), TimeMs = surrender ? 0 : TimeOf(Arg(args, "result")) };
            if (me == duel.Challenger && duel.ChallengerGame == null)
            {
                duel.ChallengerGame = game;
                return Ok(name);  // the duel stays open: no result until the challenged player's game
            }
            else if (me == duel.Challenged && duel.ChallengerGame != null && duel.ChallengedGame == null)
            {
                Decide(duel, game);
            }
            else
            {
                return Error(name, E.ERROR_INVALID_STATE, "the game of this duel is sent");
            }
            string token = Arg(args, "result").Trim('(', ')').Split(',')[0];
            return Ok(name, 0, token, IntArg(args, "credit"), duel.Winner == me ? 1 : 0);
        }

        /// <summary>The challenged player's game decides the duel: the faster sent time wins (a surrender has none).</summary>
        private static void Decide(FriendDuel duel, DuelGame game)
        {
            duel.ChallengedGame = game;
            int own = game.TimeMs, other = duel.ChallengerGame.TimeMs;
            duel.Winner = own > 0 && (other <= 0 || own < other) ? duel.Challenged : duel.Challenger;
        }

        private int FriendWins(Player winner, Player other)
        {
            return friendDuels.Count(d => d.Winner == winner && (d.Challenger == other || d.Challenged == other));
        }

        /// <summary>"(id,challenger,challenged,track,weather,raceclass,decided,message,challenger's wins,challenged's wins)" (wins over each other).</summary>
        private string FriendDuelEntry(FriendDuel d)
        {
            bool decided = d.ChallengedGame != null;
            return "(" + d.Id + "," + d.Challenger.Nick + "," + d.Challenged.Nick + "," + d.Track + "," + d.Weather + "," + d.RaceClass + "," + (decided ? 1 : 0) + ",," + FriendWins(d.Challenger, d.Challenged) + "," + FriendWins(d.Challenged, d.Challenger) + ")";
        }

        private string AcceptFriendDuel(Player me, Dictionary<string, string> args)
        {
            const string name = "acceptfriendduel";
            FriendDuel duel = FindFriendDuel(me, args);
            if (duel == null || duel.Challenged != me || duel.ChallengerGame == null || duel.ChallengedGame != null)
                return Error(name, E.ERROR_INVALID_STATE, "no open friend duel");
            if (IntArg(args, "accept") != 1)
            {
                friendDuels.Remove(duel);
                return Ok(name, duel.Id, 0, string.Empty, string.Empty, string.Empty, FriendRecord(duel.Challenger), FriendRecord(me));
            }
            DuelGame game = duel.ChallengerGame;
            // the duel's credit and how long (ms) it is valid, the challenger's ghost (id, game stream) and score, the two records
            return Ok(name, duel.Id, DuelCreditMs, game.Id, game.Stream, "(" + game.Id + "," + game.TimeMs + ")", FriendRecord(duel.Challenger), FriendRecord(me));
        }

        /// <summary>Both games of a duel: ghost id, game stream and "(id,time)" of the challenger, the same of the challenged, their records.</summary>
        private string GetFriendDuel(Player me, Dictionary<string, string> args)
        {
            FriendDuel duel = FindFriendDuel(me, args);
            if (duel == null || duel.ChallengerGame == null) return Error("getfriendduel", E.ERROR_INVALID_STATE, "no such friend duel");
            DuelGame a = duel.ChallengerGame, b = duel.ChallengedGame;
            return Ok("getfriendduel", a.Id, a.Stream, "(" + a.Id + "," + a.TimeMs + ")",
                b != null ? b.Id.ToString() : string.Empty, b != null ? b.Stream : string.Empty, b != null ? "(" + b.Id + "," + b.TimeMs + ")" : string.Empty,
                FriendRecord(duel.Challenger), FriendRecord(duel.Challenged));
        }

        /// <summary>The wins of the player over player2 and those of player2 over him (as the duel lines show them), the two records.</summary>
        private string FriendDuelStats(Player me, Dictionary<string, string> args)
        {
            Player other = FindPlayer(Arg(args, "player2"));
            if (other == null) return Error("getfriendduelstats", E.ERROR_PLAYERNOTFOUND, "no player " + Arg(args, "player2"));
            return Ok("getfriendduelstats", FriendWins(me, other), FriendWins(other, me), FriendRecord(me), FriendRecord(other));
        }
    }
}
