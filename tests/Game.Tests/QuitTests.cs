using System;
using System.IO;
using System.Linq;
using App.Core;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>J6, J27, J31, J32, J37: the game ends as Unity ends it (Exit, Ok) and the next start on the same device reads
    /// back what it saved (Player/examples/quit.txt, quit-second.txt).</summary>
    [Collection("EngineLoop")]
    public class QuitTests
    {
        /// <summary>The server of quit.txt: Anna and eight qualifiers, so the track selection's schedule runs for eight frames.</summary>
        private static GameServer.GhostServer Server()
        {
            var server = new GameServer.GhostServer();
            server.AddPlayer("Anna", Global.EncodeValue("a1"));
            // Days 120 to 127 give eight qualifiers, each one day long, all starting well after
            // the test runs.
            for (int day = 120; day < 128; day++)
                server.AddCalendarTrack("WorldCupMobile", 1, 1, 1, true, DateTime.UtcNow.AddDays(day), DateTime.UtcNow.AddDays(day + 1), "Kitzbuehel");
            return server;
        }

        [Fact]
        public void ExitOkSendsOnApplicationQuitTheApplicationExitsDrainingItsScheduleAndPlayerPrefsAreSaved()
        {
            string output = PluginBootTests.RunOnDevice(Server(), "quit.txt", 200);

            // If the quit line never appears, IndexOf returns -1 and Substring throws, so the test
            // fails here rather than passing on earlier output.
            string quit = output.Substring(output.IndexOf("[Player] the game quit"));
            Assert.Contains("plug-in PushMessagePlugin: schedule", quit);  // Game.OnExit drained the schedule that still ran
            Assert.Contains("plug-in AdMobPlugin: DestroyAd", quit);
            Assert.Contains("InstallationId", File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt")));
        }

        [Fact]
        public void TheNextStartHasTheInstallationIdTheBoughtCountsAndVibrationOffAndDeletesTheLoadedProfile()
        {
            // each start is a Player process of its own, as the app is started again: one data folder, one server
            string data = Path.Combine(Path.GetTempPath(), "quit-" + Path.GetRandomFileName());
            // Both Player processes started below reach this one host at the port it reports.
            using (var host = new GameServer.GameServerHost(Server(), 0))
            {
                Func<string, int, string> start = (example, frames) =>
                {
                    var info = new System.Diagnostics.ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Player.dll")
                        + "\" --platform Android --frames " + frames + " --input Player/examples/" + example)
                        { WorkingDirectory = ToolsTests.FindRoot(), RedirectStandardOutput = true, UseShellExecute = false };
                    // The two starts share this folder, so the second start reads the PlayerPrefs
                    // the first one wrote.
                    info.Environment["GAME_PERSISTENT"] = data;
                    info.Environment["GAME_SERVER"] = "127.0.0.1:" + host.Port;
                    using (var player = System.Diagnostics.Process.Start(info))
                    {
                        // The output is read to its end before waiting, so a child that fills the
                        // pipe buffer cannot block both processes.
                        string text = player.StandardOutput.ReadToEnd();
                        player.WaitForExit();
                        return text;
                    }
                };
                start("quit.txt", 200);
                // Single throws unless exactly one InstallationId line exists. The value is the
                // field after the first tab.
                string installation = File.ReadAllLines(Path.Combine(data, "Android/data/com.magic.skigame/files/PlayerPrefs.txt"))
                    .Single(l => l.StartsWith("InstallationId")).Split('\t')[1];

                string output = start("quit-second.txt", 110);
                Assert.Contains("installationid=" + installation + "&edition=WorldCupMobile&inventory=c,130,", output);  // as bought
                Assert.Contains(",hp,1,", output);
                Assert.Contains("\"Vibration\"\nBox (x:560", output);           // off (on: x 520)
                Assert.DoesNotContain("[Exception]", output);                  // the loaded profile deleted
                // Only the last frame's dump counts, so a name drawn in earlier frames does not
                // matter.
                string last = output.Substring(output.LastIndexOf("--- frame"));
                Assert.Contains("\"Login\"", last);                             // the menu bar shows the default user
                Assert.DoesNotContain("\"Anna\"", last);
            }
        }
    }
}
