using System;
using System.IO;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>The race tests' start: a first start booted to the main menu as the Player boots it (the server stand-in,
    /// in-process, answers the menu's country check and the race's commands), then a Player input file fed frame by frame
    /// as the Player feeds it.</summary>
    internal static class RacePlay
    {
        private static readonly string[] Saved = { "userconfig", "OfflineProfiles.xml", "Profiles.xml" };

        /// <summary>The project's Assets folder (beside Game.sln).</summary>
        internal static string Assets
        {
            get
            {
                // Walks up from the test binaries' folder to the first one holding Game.sln. With
                // none found, Assets is null and every Path.Combine(Assets, ...) below throws.
                for (string dir = AppContext.BaseDirectory; dir != null; dir = Path.GetDirectoryName(dir))
                    if (File.Exists(Path.Combine(dir, "Game.sln"))) return Path.Combine(dir, "Assets");
                return null;
            }
        }

        /// <summary>Boots and plays Player/examples/FILE up to the frame `last`, calling eachFrame after each frame; the
        /// server is a fresh stand-in unless one is given. The next boot is a first start again.</summary>
        internal static void BootAndPlay(string file, int last, Action<int> eachFrame, GameServer.GhostServer server = null)
        {
            using (var host = new GameServer.GameServerHost(server ?? new GameServer.GhostServer(), 0))
            {
                Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:" + host.Port);
                try { Play(file, last, eachFrame); }
                finally
                {
                    Environment.SetEnvironmentVariable("GAME_SERVER", null);
                    Input.acceleration = Vector3.zero;  // the device lies flat again for the next test
                    foreach (string saved in Saved) File.Delete(Path.Combine(Assets, saved));
                }
            }
        }

        /// <summary>Ends the booted game as the next boot would (its managers save the logged-in profile and the user
        /// config as they close) and deletes what they saved: the next boot is a first start again.</summary>
        internal static void Quit()
        {
            EngineLoop.Reset();
            foreach (string saved in Saved) File.Delete(Path.Combine(Assets, saved));
        }

        private static void Play(string file, int last, Action<int> eachFrame)
        {
            string assets = Assets;
            Application.dataPath = assets;
            Application.platform = RuntimePlatform.LinuxPlayer;
            // A new random folder for each play, so nothing an earlier test saved there reaches
            // this first start.
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "race-" + Path.GetRandomFileName());
            // Deleted before the boot because the boot reads these files. File.Delete of a missing
            // file does nothing.
            foreach (string saved in Saved) File.Delete(Path.Combine(assets, saved));  // a first start, as the inputs expect
            Directory.SetCurrentDirectory(Path.GetDirectoryName(assets));
            EngineLoop.Reset();
            // the server's answers arrive between frames, as in the Player
            EngineLoop.BetweenFrames = () => Player.NetworkGate.Between(Player.Program.AwaitNetwork);
            Player.NetworkGate.Redirect();
            Input.acceleration = Vector3.zero;
            EngineLoop.StartScene(typeof(RootNode));
            // At most 20 frames. If the menu never shows, the input still runs against whatever is
            // up.
            for (int i = 0; i < 20 && !State.Get<StateGameMenuMain>().IsLateEnabled; i++) EngineLoop.RunFrame();

            Player.InputScript input = Player.InputScript.Parse(File.ReadAllLines(Path.Combine(Path.GetDirectoryName(assets), "Player/examples/" + file)));
            // Numbering carries on from the boot's frames, so an input file counts its frames from
            // the first boot frame. With last at or below that count, nothing is fed and eachFrame
            // never runs.
            for (int frame = Time.frameCount + 1; frame <= last; frame++)
            {
                input.Feed(frame, TextWriter.Null);
                EngineLoop.RunFrame();
                eachFrame(frame);
            }
        }
    }
}
