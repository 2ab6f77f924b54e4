using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using AdGeometry;
using App.Core;
using Achievements2;
using GameServer;
using Http;
using Networking;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Adds nothing to ProbeBase. It gives State.Get a type of its own, so this test's probe is its
    /// own single instance, kept apart from other probes.
    /// </summary>
    public class AchievementProbe : ProbeBase { }

    /// <summary>The economy and achievements as far as they build: the inventory's counts and their wire form, and the
    /// achievement settings read from the game-server stand-in.</summary>
    [Collection("network")]
    public class EconomyTests : DeviceBootTest
    {
        [Fact]
        public void J31TheShopSellsAnItemForCoinsAfterConfirmationAndTheNextSyncSendsIt()
        {
            BootDevice();
            IabManager iab = State.Get<IabManager>();
            // The inventory starts with 100 coins under the key "c".
            Assert.Equal(100, iab.Inventory.GetItemCounts().GetCount("c")); // the initial inventory, uploaded at the start
            StateGameShop shop = OpenShop();
            Assert.Contains(EngineLoop.Gui, d => d.Text == "Helmet");
            const string wallet = "Label (x:555, y:550, w:60, h:40) ";  // the track selection's wallet, beside its Shop
            Assert.Contains(wallet + "\"100\"", EngineLoop.GuiText);

            Click(490, 360); // the hp item's Buy button: the confirmation
            StateGameShopConfirm confirm = State.Get<StateGameShopConfirm>();
            Assert.True(confirm.IsActive());
            Click(310, 400); // Ok
            Assert.True(confirm.Confirmed);
            // The hp item costs 20 coins: the count goes from 100 to 80, and one hp is added.
            Assert.Equal(80, iab.Inventory.GetItemCounts().GetCount("c"));
            Assert.Equal(1, iab.Inventory.GetItemCounts().GetCount("hp"));
            Assert.True(State.Get<StateMessage>().IsActive()); // "purchased"
            // The wallet label moves to the new count over several frames, so it is read only
            // after they have run.
            Frames(25);
            Assert.Contains(wallet + "\"80\"", EngineLoop.GuiText);  // the wallet ran to the new count, the shop still open

            // the transfer is sent with the next sync of the server sync manager (as the menu bar starts it)
            string installation = Global.LoadOrCreateInstallationId();
            // The server still holds 100 here, because the purchase stays local until a sync sends
            // its transfer.
            Assert.Equal(100, server.InventoryCount(installation, "c"));
            State.Get<ServerSyncManager>().StartSync();
            // The transfer list empties only once the server has taken the transfer. The counts
            // below are read after that.
            RunUntil(() => iab.Inventory.GetTransfers().Count == 0); // StateSendVirtualPurchases: the server paid it
            Assert.Equal(new[] { 80, 1 }, new[] { server.InventoryCount(installation, "c"), server.InventoryCount(installation, "hp") });
        }

        [Fact]
        public void J33_AchievementSettingsComeFromTheServer()
        {
            // The fields are id, level, weather, fromFrame and toFrame, in the order the assertion
            // below joins them.
            server.AchievementConfigs.Add(new[] { 12, 41, 2, 100, 250 });
            // A level of -1 has to come back unchanged.
            server.AchievementConfigs.Add(new[] { 7, -1, 1, 0, 0 });
            var probe = State.Get<AchievementProbe>();
            ControlNode.GetRoot().RunChildState(probe);
            GhostServerProtocol guest = NetworkTests.Connect(probe, host.Url(), null, null);  // a guest's screen asks them too
            var config = new GetAchievementConfig();
            Send(probe, guest, config);

            Assert.False(config.HasError());
            Assert.Equal(new[] { "12 41 2 100 250", "7 -1 1 0 0" },
                config.configs.Select(c => c.id + " " + c.level + " " + c.weather + " " + c.fromFrame + " " + c.toFrame));
        }

        [Fact]
        public void J33_FiveCleanTrainingRunsAwardProfessionalWhichThePopupShowsAndTheServerAnswersForTheLogin()
        {
            string assets = Application.dataPath;
            // A fresh data folder for each run, so achievements saved by an earlier run do not
            // count towards this one.
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "achievements-" + Path.GetRandomFileName());
            File.Delete(Path.Combine(assets, "userconfig"));  // a first start: no rate prompt on entering the race
            server.AddPlayer("Anna", Global.EncodeValue("a1"));  // as the Player's run: --player Anna a1 --qualifier WorldCup,Kitzbuehel,-0.5,0
            server.AddCalendarTrack("WorldCup", 1, 0, 0, true, DateTime.UtcNow.AddDays(-0.5), DateTime.UtcNow.AddDays(0.5), "Kitzbuehel");
            var output = new StringWriter();
            // the Player's input: login as Anna, the race of race.txt five times (Escape, Start, a tap), then a qualifying run
            Player.Program.Run("RootNode", 2350, Player.InputScript.Parse(File.ReadAllLines(Path.Combine(Path.GetDirectoryName(assets), "Player/examples/achievements.txt"))), output);
            try
            {
                Assert.Contains("getachievements;0;Anna;()", output.ToString());            // the login's sync: answered, no error box
                Assert.True(State.Get<StateGameRaceFinished>().IsActive());
                AchievementManager achievements = State.Get<AchievementManager>();
                Assert.True(achievements.IsTriggeredAchievement(3));                     // Professional: five clean finishes
                Assert.Contains(achievements.TriggeredAchievements, a => a.Id == 3);
                Assert.Contains("Label (x:290, y:20, w:300, h:30) \"Achievement: Professional\"", output.ToString()); // the popup showed it
                Assert.Equal(1, server.AchievementsOf("Anna")[3]);                        // sent with the qualifying run's credit
                var next = new StringWriter();
                Player.Program.Run("RootNode", 60, Player.InputScript.Parse(new string[0]), next);  // the next start logs Anna in
                Assert.Contains("getachievements;0;Anna;((23,5),(3,1))", next.ToString()); // with Synchronized: runs 2 to 5 and the qualifying run end in the ghost's time
            }
            finally
            {
                // Deleted again so that later tests also start as a first start.
                File.Delete(Path.Combine(assets, "userconfig"));
            }
        }

        [Fact]
        public void J33_ThreeFriendDuelsWonByTheirFirstPlayerAwardDuelWinsWhichTheQualifyingRunSends()
        {
            string assets = Application.dataPath;
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "achievements-" + Path.GetRandomFileName());
            File.Delete(Path.Combine(assets, "userconfig"));
            server.AddPlayer("Anna", Global.EncodeValue("a1"));  // as the Player's run of achievements-duel.txt
            server.AddPlayer("Ben", Global.EncodeValue("b1"));
            // Anna, the first player, finishes each duel 500 ahead of Ben, so she wins all three:
            // 9000 against 9500, 9500 against 10000, 10000 against 10500.
            foreach (int time in new[] { 9000, 9500, 10000 }) server.AddFriendDuel(server.FindPlayer("Anna"), server.FindPlayer("Ben"), time, time + 500);
            server.AddCalendarTrack("WorldCup", 1, 0, 0, true, DateTime.UtcNow.AddDays(-0.5), DateTime.UtcNow.AddDays(0.5), "Kitzbuehel");
            var output = new StringWriter();
            Player.Program.Run("RootNode", 560, Player.InputScript.Parse(File.ReadAllLines(Path.Combine(Path.GetDirectoryName(assets), "Player/examples/achievements-duel.txt"))), output);
            try
            {
                AchievementManager achievements = State.Get<AchievementManager>();
                Assert.True(achievements.IsTriggeredAchievement(9));                     // DuelWins: the third replay
                Assert.False(achievements.IsTriggeredAchievement(19));                   // Nemesis: three wins of five
                Assert.Contains("\"Achievement: Duel winner\"", output.ToString());
                // Only achievement 9 reaches the server, and Nemesis is not among the keys.
                Assert.Equal(new[] { 9 }, server.AchievementsOf("Anna").Keys);           // sent with the qualifying run's credit
            }
            finally
            {
                File.Delete(Path.Combine(assets, "userconfig"));
            }
        }

        [Fact]
        public void InventoryCountsMergeClampAndTravelAsText()
        {
            string rest;
            // The input holds name and count pairs. The token left over after the last pair comes
            // back in rest.
            ItemCounts inventory = ItemCounts.Deserialize2("credits,50,ski_1,1,v3", out rest);
            Assert.Equal("v3", rest);

            var purchase = new ItemCounts();
            purchase.Set("credits", -80);
            purchase.Set("ski_2", 1);
            inventory.Merge(purchase);
            // 50 - 80 would be -30, but the merge clamps the count to 0.
            Assert.Equal(0, inventory.GetCount("credits"));          // a count never goes below zero
            Assert.Equal(2, inventory.GetCountByPrefix("ski_"));
            // Serialize writes the pairs, then the version token passed in, with no separator
            // after it.
            Assert.Equal("credits,0,ski_1,1,ski_2,1,v4", inventory.Serialize("v4"));

            var reset = new ItemCounts();
            reset.Set("*", 0);
            reset.Set("credits", 10);
            inventory.Merge(reset);                                   // "*" clears the inventory first
            // An empty version still leaves the comma after the last pair.
            Assert.Equal("*,0,credits,10,", inventory.Serialize(string.Empty));
        }
    }
}
