// Stand-in for the game's server (not rebuilt): the commands of the register form's data, the installations' push registration and the inventory (sessionless: kept
// per installation id, as StateGetInventory, StateSetInventory and StateSendVirtualPurchases send them), the competition
// calendar of an edition (a tournament on it is raced by the first places of its track's qualifier: starttournamentmode),
// the ghosts (the data of each player's best run on a track or tournament, as sendgame brought it) and the
// in-app purchase vouchers (IabManager asks /iab/IabRedeem.php; an order is paid only when a test registered it).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AdGeometry;
using E = Networking.ClientCommand.ErrorCodes;

namespace GameServer
{
    public partial class GhostServer
    {
        private class Inventory
        {
            public ItemCounts Items = new ItemCounts();
            /// <summary>The inventory key that the client appends to its counts (EconomyManagerBase.GetInventoryKey).</summary>
            public string Key = string.Empty;
            /// <summary>Items granted on the server that the client has not merged yet (getinventory's second value).</summary>
            public readonly ItemCounts Pending = new ItemCounts();
            /// <summary>The transfers taken (virtualpurchase: timestamp, source, price, item, count): each is taken once.</summary>
            public readonly HashSet<string> Transfers = new HashSet<string>();
        }

        private class CalendarTrack
        {
            public int Id, TrackId, WeatherId, RaceClass;
            public bool IsQualifier;
            public long StartMs, EndMs;
            public string Track;
            /// <summary>A tournament's: how many of the first places of the qualifier's ranking on its track qualify for it.</summary>
            public int Qualified;
        }

        private class Ghost
        {
            public int Id;
            public string Data;
        }

        private readonly Dictionary<string, Inventory> inventories = new Dictionary<string, Inventory>();
        private readonly Dictionary<string, List<CalendarTrack>> calendars = new Dictionary<string, List<CalendarTrack>>(StringComparer.OrdinalIgnoreCase);
        // the ghost of each player's best run, per "track,weather,raceclass"
        private readonly Dictionary<string, Dictionary<string, Ghost>> ghosts = new Dictionary<string, Dictionary<string, Ghost>>();
        private readonly Dictionary<string, ItemCounts> paidOrders = new Dictionary<string, ItemCounts>();
        private readonly HashSet<string> redeemedOrders = new HashSet<string>();
        private int nextGhostId = 1;

        /// <summary>The register form's fields that getregisterdata answers, by position, as the register screens read
        /// them (StateMenuRegisterDesktop/Mobile): the e-mail, male, first and last name, the zip code, the info flags, the
        /// birthday, the country's number, street, street number and place. The client reads nothing at 4, 5 and 7.</summary>
        private static readonly string[] RegisterDataLayout =
        {
            "email", "male", "firstname", "lastname", null, null, "zipcode", null, "infomode", "birthday", "fk_country",
            "street", "streetnumber", "place"
        };

        private static readonly string[] RegisterFields =
        {
            "email", "firstname", "lastname", "birthday", "fk_country", "street", "streetnumber", "place", "zipcode", "male",
            "optional_fields", "location", "language", "infomode"
        };

        /// <summary>Items granted to an installation on the server: its next getinventory hands them to the client.</summary>
        public void Grant(string installationId, string item, int count)
        {
            lock (sync)
            {
                Inventory inventory = InventoryOf(installationId);
                inventory.Pending.Set(item, inventory.Pending.GetCount(item) + count);
            }
        }

        /// <summary>The counts that the server keeps for an installation.</summary>
        public int InventoryCount(string installationId, string item)
        {
            lock (sync) return InventoryOf(installationId).Items.GetCount(item);
        }

        /// <summary>A track of an edition's competition calendar, from start to end (with the track's name when given); a tournament
        /// (not a qualifier) is open to the first `qualified` places of the qualifier's ranking on its track.</summary>
        public void AddCalendarTrack(string edition, int trackId, int weatherId, int raceClass, bool qualifier, DateTime start, DateTime end, string track = null, int qualified = 0)
        {
            lock (sync)
            {
                List<CalendarTrack> calendar;
                if (!calendars.TryGetValue(edition, out calendar)) calendars[edition] = calendar = new List<CalendarTrack>();
                calendar.Add(new CalendarTrack { Id = calendars.Values.Sum(c => c.Count) + 1, TrackId = trackId, WeatherId = weatherId, RaceClass = raceClass, IsQualifier = qualifier, StartMs = ToMs(start), EndMs = ToMs(end), Track = track, Qualified = qualified });
            }
        }

        /// <summary>A test's own call: the store order was paid, its voucher brings these items.</summary>
        public void RegisterPaidOrder(string orderId, string item, int count)
        {
            lock (sync)
            {
                ItemCounts items;
                if (!paidOrders.TryGetValue(orderId, out items)) paidOrders[orderId] = items = new ItemCounts();
                items.Set(item, items.GetCount(item) + count);
            }
        }

        /// <summary>The voucher of a paid order (IabRedeem.php's query), once; null when the order was not paid or was redeemed.</summary>
        public string Redeem(string query)
        {
            lock (sync)
            {
                var args = new Dictionary<string, string>();
                foreach (string pair in query.Split('&'))
                {
                    int eq = pair.IndexOf('=');
                    if (eq > 0) args[pair.Substring(0, eq)] = pair.Substring(eq + 1);
                }
                string order = Arg(args, "orderid");
                ItemCounts items;
                if (!paidOrders.TryGetValue(order, out items) || !redeemedOrders.Add(order)) return null;
                var voucher = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?><XmlInAppVoucher><ConsumableItems>");
                foreach (string item in items.Dictionary.Keys)
                    voucher.Append("<XmlInAppConsumableItem Id=\"" + item + "\" Value=\"" + items[item] + "\" />");
                return voucher.Append("</ConsumableItems></XmlInAppVoucher>").ToString();
            }
        }

        private static long ToMs(DateTime time)
        {
            return (long)(time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        private Inventory InventoryOf(string installationId)
        {
            Inventory inventory;
            if (!inventories.TryGetValue(installationId ?? string.Empty, out inventory)) inventories[installationId ?? string.Empty] = inventory = new Inventory();
            return inventory;
        }

        private static void KeepRegisterData(Player player, Dictionary<string, string> args)
        {
            foreach (string field in RegisterFields)
                if (args.ContainsKey(field)) player.RegisterData[field] = args[field];
        }

        private string GetRegisterData(Player me)
        {
            return Ok("getregisterdata", RegisterDataLayout.Select(f =>
            {
                string value;
                return f != null && me.RegisterData.TryGetValue(f, out value) ? value : string.Empty;
            }).Cast<object>().ToArray());
        }

        private string SetRegisterData(Player me, Dictionary<string, string> args)
        {
            KeepRegisterData(me, args);
            if (Arg(args, "pass").Length > 0) me.Password = Arg(args, "pass");
            if (args.ContainsKey("email")) me.Email = Arg(args, "email");
            return Ok("setregisterdata");
        }

        /// <summary>The push registration of each installation (sessionless, as the economy's start and StateInitPushMessage
        /// send it): "edition,language,type,token" (type NONE and no token without a valid one).</summary>
        public readonly Dictionary<string, string> InstallationDevices = new Dictionary<string, string>();

        private string RegisterInstallationDevice(Dictionary<string, string> args)
        {
            InstallationDevices[Arg(args, "installationid")] = Arg(args, "clientedition") + "," + Arg(args, "language") + "," + Arg(args, "type") + "," + Arg(args, "token");
            return Ok("registerinstallationdevice");
        }

        /// <summary>The installation's counts with its key, and the items granted since ("" when none).</summary>
        private string GetInventory(Dictionary<string, string> args)
        {
            Inventory inventory = InventoryOf(Arg(args, "installationid"));
            string pending = inventory.Pending.Dictionary.Count == 0 ? string.Empty : inventory.Pending.Serialize(inventory.Key);
            return Ok("getinventory", inventory.Items.Serialize(inventory.Key), pending);
        }

        /// <summary>The client's whole inventory; a modification upload (the granted items merged) clears what was granted.</summary>
        private string SetInventory(Dictionary<string, string> args)
        {
            Inventory inventory = InventoryOf(Arg(args, "installationid"));
            string key;
            inventory.Items = ItemCounts.Deserialize2(Arg(args, "inventory"), out key);
            inventory.Key = key;
            if (IntArg(args, "ismodification") == 1) inventory.Pending.ClearAll();
            return Ok("setinventory");
        }

        /// <summary>A transfer of the client's inventory: the source's count is paid (refused when the installation has too
        /// few), the item's count is added; a transfer sent again (its timestamp and items: one installation records several
        /// in one millisecond, as MergeItems and a bundle's contents do) is answered without being taken again.</summary>
        private string VirtualPurchase(Dictionary<string, string> args)
        {
            const string name = "virtualpurchase";
            Inventory inventory = InventoryOf(Arg(args, "installationid"));
            string item = Arg(args, "item"), source = Arg(args, "sourceitem");
            int quantity = IntArg(args, "quantity"), price = IntArg(args, "sourcequantity");
            if (item.Length == 0 || quantity < 0 || price < 0) return Error(name, E.ERROR_WRONGARGUMENTS, "no such transfer");
            string transfer = string.Join(",", Arg(args, "timestamp"), source, price, item, quantity);
            if (inventory.Transfers.Contains(transfer)) return Ok(name);
            if (price > 0)
            {
                int have = inventory.Items.GetCount(source);
                if (have < price) return Error(name, E.ERROR_INVALIDCREDIT, "not enough " + source + ": " + have + " of " + price);
                inventory.Items.Set(source, have - price);
            }
            inventory.Items.Set(item, inventory.Items.GetCount(item) + quantity);
            inventory.Transfers.Add(transfer);
            return Ok(name);
        }

        /// <summary>The server's time, the edition's calendar as the track activation's XML (its Track elements, as the client's
        /// XmlTrackActivatorContainer reads them; each track enabled while it
        /// runs; a tournament's qualification threshold: the time of its last qualified place) and the number of its tracks.</summary>
        private string GetCompetitionCalendar(Dictionary<string, string> args)
        {
            List<CalendarTrack> calendar;
            if (!calendars.TryGetValue(Arg(args, "edition"), out calendar)) calendar = new List<CalendarTrack>();
            long now = NowMs();
            var xml = new StringBuilder("<TrackActivation>");
            for (int i = 0; i < calendar.Count; i++)
            {
                CalendarTrack t = calendar[i];
                xml.Append("<Track Id=\"" + t.Id + "\"" + (t.Track != null ? " Track=\"" + t.Track + "\"" : "") + " TrackId=\"" + t.TrackId + "\" WeatherId=\"" + t.WeatherId + "\" RaceClass=\"" + t.RaceClass
                    + "\" IsQualifier=\"" + (t.IsQualifier ? "true" : "false") + "\" IsEnabled=\"" + (t.StartMs <= now && now < t.EndMs ? "true" : "false")
                    + (t.IsQualifier ? "" : "\" QualificationThreshold=\"" + Qualifiers(t).Select(r => r.Value).DefaultIfEmpty(0).Last())
                    + "\" TimeEnable=\"" + t.StartMs + "\" TimeStart=\"" + t.StartMs + "\" TimeEnd=\"" + t.EndMs + "\" />");
            }
            xml.Append("</TrackActivation>");
            return Ok("getcompetitioncalendar", now, xml.ToString(), calendar.Count);
        }

        /// <summary>The key of a calendar tournament's results and ghosts (its id).</summary>
        private static string TournamentKey(int id)
        {
            return "tournament " + id;
        }

        /// <summary>The players that qualified for the tournament: the first of the qualifier's ranking on its track (the track's
        /// results in its weather and game mode), as many as the tournament takes, fastest first.</summary>
        private List<KeyValuePair<string, int>> Qualifiers(CalendarTrack tournament)
        {
            Dictionary<string, int> best;
            results.TryGetValue(tournament.TrackId + "," + tournament.WeatherId + "," + tournament.RaceClass, out best);
            return (best ?? new Dictionary<string, int>()).OrderBy(r => r.Value).Take(tournament.Qualified).ToList();
        }

        /// <summary>starttournamentmode: the tournament of the track and game mode that runs now, for a player who qualified:
        /// code, id, title, open, capacity, message (none: the race starts), track, weather, tournament id, start, end.</summary>
        private string StartTournamentMode(Player me, Dictionary<string, string> args)
        {
            const string name = "starttournamentmode";
            CalendarTrack t = calendars.Values.SelectMany(c => c).FirstOrDefault(c => !c.IsQualifier && c.TrackId == IntArg(args, "trackid") && c.RaceClass == IntArg(args, "raceclass"));
            if (t == null) return Error(name, E.ERROR_NOTOURNAMENT, "no tournament on track " + Arg(args, "trackid"));
            if (NowMs() < t.StartMs) return Error(name, E.ERROR_TOURNAMENTNOTSTARTED, "the tournament has not started");
            if (NowMs() >= t.EndMs) return Error(name, E.ERROR_TOURNAMENTOVER, "the tournament is over");
            if (!Qualifiers(t).Any(r => r.Key == me.Nick)) return Error(name, E.ERROR_NOTQUALIFIED, me.Nick + " did not qualify");
            return Ok(name, "T" + t.Id, t.Id, t.Track ?? string.Empty, 1, t.Qualified, string.Empty, t.TrackId, t.WeatherId, t.Id, t.StartMs, t.EndMs);
        }

        private void KeepGhost(string key, string nick, string data)
        {
            Dictionary<string, Ghost> track;
            if (!ghosts.TryGetValue(key, out track)) ghosts[key] = track = new Dictionary<string, Ghost>();
            track[nick] = new Ghost { Id = nextGhostId++, Data = data };
        }

        /// <summary>A sent game of the player on the track (its id, weather 0, game mode 0), kept as sendgame keeps it: the time
        /// as sent and the game's data (escaped as the client's command line carries it).</summary>
        public void AddGame(Player player, int track, int timeMs, string data)
        {
            lock (sync)
            {
                string key = track + ",0,0";
                if (!results.ContainsKey(key)) results[key] = new Dictionary<string, int>();
                results[key][player.Nick] = timeMs;
                KeepGhost(key, player.Nick, Unescape(data));
            }
        }

        /// <summary>"(id,nick,time,0,edition,0,0,,location)" of the player's best time (0: none).</summary>
        private string Entry(string key, Player player)
        {
            Dictionary<string, int> best;
            int time = results.TryGetValue(key, out best) && best.ContainsKey(player.Nick) ? best[player.Nick] : 0;
            return "(" + player.Id + "," + player.Nick + "," + time + ",0," + player.Edition + ",0,0,," + player.Location + ")";
        }

        /// <summary>The players with a ghost on the track, fastest first.</summary>
        private List<KeyValuePair<string, int>> GhostRuns(string key)
        {
            Dictionary<string, int> best;
            Dictionary<string, Ghost> track;
            if (!results.TryGetValue(key, out best) || !ghosts.TryGetValue(key, out track)) return new List<KeyValuePair<string, int>>();
            return best.Where(r => track.ContainsKey(r.Key)).OrderBy(r => r.Value).ToList();
        }

        private static string GhostKey(Dictionary<string, string> args)
        {
            if (args.ContainsKey("tournamentid")) return TournamentKey(IntArg(args, "tournamentid"));
            return IntArg(args, "trackid") + "," + IntArg(args, "weatherid") + "," + IntArg(args, "raceclass");
        }

        /// <summary>getghost / getghostpreview: the ghost that the mode picks (next better than mine, the leader's own; the best; of a rank; of a
        /// player; nearest a time in ms): its id, its data and "((ghost's entry),(my entry))".</summary>
        private string GetGhost(string name, Player me, Dictionary<string, string> args)
        {
            if (args.ContainsKey("privatetournamentid"))
                return Error(name, E.ERROR_NOTOURNAMENT, "no ghosts are kept for private tournaments");
            string key = GhostKey(args);
            List<KeyValuePair<string, int>> runs = GhostRuns(key);
            string parameter = Arg(args, "parameter");
            int mine = runs.FindIndex(r => r.Key == me.Nick);
            int pick;
            switch (IntArg(args, "mode"))
            {
                case 1: pick = Math.Max(0, (mine < 0 ? runs.Count : mine) - 1); break;          // NEXT
                case 2: pick = 0; break;                                                          // BEST
                case 3: pick = IntArg(args, "parameter") - 1; break;                              // RANK
                case 4: pick = runs.FindIndex(r => string.Equals(r.Key, parameter, StringComparison.OrdinalIgnoreCase)); break; // NAME
                case 5:                                                                           // TIME
                    int time = IntArg(args, "parameter");
                    pick = runs.Count == 0 ? -1 : runs.IndexOf(runs.OrderBy(r => Math.Abs(r.Value - time)).First());
                    break;
                default: return Error(name, E.ERROR_WRONGARGUMENTS, "ghost mode " + Arg(args, "mode") + " is not kept");
            }
            if (pick < 0 || pick >= runs.Count) return Error(name, E.ERROR_PLAYERNOTFOUND, "no ghost for mode " + Arg(args, "mode") + " " + parameter);
            Player owner = FindPlayer(runs[pick].Key);
            Ghost ghost = ghosts[key][owner.Nick];
            return Ok(name, ghost.Id, ghost.Data, "(" + Entry(key, owner) + "," + Entry(key, me) + ")");
        }

        /// <summary>My entry and the ghosts ranked from highrange places above mine to lowrange below (nearest first, at most
        /// numghosts, fastest first): "((id,data,(entry)),...)".</summary>
        private string GetMultiGhosts(Player me, Dictionary<string, string> args)
        {
            const string name = "getmultighosts";
            if (args.ContainsKey("privatetournamentid"))
                return Error(name, E.ERROR_NOTOURNAMENT, "no ghosts are kept for private tournaments");
            string key = GhostKey(args);
            List<KeyValuePair<string, int>> runs = GhostRuns(key);
            int mine = runs.FindIndex(r => r.Key == me.Nick);
            int place = mine < 0 ? runs.Count : mine;
            var chosen = Enumerable.Range(0, runs.Count)
                .Where(i => i != mine && i >= place - IntArg(args, "highrange") && i <= place + IntArg(args, "lowrange"))
                .OrderBy(i => Math.Abs(i - place)).Take(IntArg(args, "numghosts")).OrderBy(i => i)
                .Select(i =>
                {
                    Player owner = FindPlayer(runs[i].Key);
                    Ghost ghost = ghosts[key][owner.Nick];
                    return "(" + ghost.Id + "," + ghost.Data + "," + Entry(key, owner) + ")";
                });
            return Ok(name, Entry(key, me), "(" + string.Join(",", chosen) + ")");
        }
    }
}
