using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>J19: the ghost race, the ghost training and the replay, started from the main menu with the Player's input
    /// file.</summary>
    [Collection("EngineLoop")]
    public class RaceModeTests
    {
        private static string assets;

        // boots a first start to the main menu as the Player does (the server stand-in answers the menu's country check),
        // then feeds Player/examples/FILE frame by frame up to `last`, calling eachFrame after each frame
        private static void BootAndPlay(string file, int last, Action<int> eachFrame)
        {
            using (var host = new GameServer.GameServerHost(new GameServer.GhostServer(), 0))
            {
                Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:" + host.Port);
                try { Play(file, last, eachFrame); }
                finally
                {
                    Environment.SetEnvironmentVariable("GAME_SERVER", null);
                    foreach (string saved in new[] { "userconfig", "OfflineProfiles.xml", "Profiles.xml" })
                        File.Delete(Path.Combine(assets, saved));  // the next boot is a first start again
                }
            }
        }

        private static void Play(string file, int last, Action<int> eachFrame)
        {
            for (string dir = AppContext.BaseDirectory; assets == null && dir != null; dir = Path.GetDirectoryName(dir))
                if (File.Exists(Path.Combine(dir, "Game.sln"))) assets = Path.Combine(dir, "Assets");
            Application.dataPath = assets;
            Application.platform = RuntimePlatform.LinuxPlayer;
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "race-modes-" + Path.GetRandomFileName());
            foreach (string saved in new[] { "userconfig", "OfflineProfiles.xml", "Profiles.xml" })
                File.Delete(Path.Combine(assets, saved));  // a first start without a kept ghost, as the input expects
            Directory.SetCurrentDirectory(Path.GetDirectoryName(assets));
            EngineLoop.Reset();
            Input.acceleration = Vector3.zero;
            EngineLoop.StartScene(typeof(RootNode));
            for (int i = 0; i < 20 && !State.Get<StateGameMenuMain>().IsLateEnabled; i++) EngineLoop.RunFrame();

            string[] input = File.ReadAllLines(Path.Combine(Path.GetDirectoryName(assets), "Player/examples/" + file));
            for (int frame = Time.frameCount + 1; frame <= last; frame++)
            {
                foreach (string line in input)
                {
                    string[] e = line.Split(' ');
                    if (e[0] == (frame - 1).ToString() && e[1] == "key") EngineLoop.KeyUp((KeyCode)Enum.Parse(typeof(KeyCode), e[2]));
                    if (e[0] != frame.ToString()) continue;
                    if (e[1] == "click") { EngineLoop.MouseDown(float.Parse(e[2]), float.Parse(e[3])); EngineLoop.MouseUp(float.Parse(e[2]), float.Parse(e[3])); }
                    if (e[1] == "key") EngineLoop.KeyDown((KeyCode)Enum.Parse(typeof(KeyCode), e[2]));
                }
                EngineLoop.RunFrame();
                eachFrame(frame);
            }
        }

        [Fact]
        public void J19_TheTrainingGhostRacesAgainstThePlayerAndItsReplayPlaysWithTheReplayCameras()
        {
            int ghostRaceSkiers = 0, ghostTime = 0;
            bool replayed = false, replayCamera = false, bottomCamera = false, replayFinished = false;
            BootAndPlay("race-replay.txt", 1545, frame =>
            {
                ModeGameRace race = State.Get<ModeGameRace>();
                if (frame == 975) ghostRaceSkiers = race.RaceWorld.GetSkiers().Count;  // the third run: the player and his ghost
                if (frame == 1165)
                {
                    var ghost = ((XmlGameOfflineProfile)State.Get<OfflineProfileManager>().CurrentProfile).GetTrainingGhost("Kitzbuehel", Magic.Game.Common.User.Weather.SUN, Magic.Game.Common.User.GameMode.DEFAULT);
                    ghostTime = (int)ghost.Time;
                }
                if (frame > 1181 && race.IsReplay && race.RaceWorld.GetPlayerSkier() != null)
                {
                    replayed = true;
                    ReplayCameraControl cam = race.RaceWorld.CameraObject.GetComponent<ReplayCameraControl>();
                    Vector3 at = race.RaceWorld.CameraObject.transform.position;
                    // the replay camera stands where the segment that holds the skier has its camera
                    if (!cam.Pause && at == new Vector3(12f, 2f, 10f)) replayCamera = true;
                    if (!cam.Pause && at == new Vector3(-12f, -14f, 90f)) bottomCamera = true;
                    if (State.Get<StateGameRaceFinished>().IsActive()) replayFinished = true;
                }
            });

            ModeGameRace mode = State.Get<ModeGameRace>();
            Assert.Equal(2, ghostRaceSkiers);
            Assert.True(replayed, "the replay runs");
            Assert.True(replayCamera && bottomCamera, "the replay camera cuts from the top segment's camera to the bottom one's");
            Assert.True(replayFinished, "the replay finishes");
            // the replayed race is the kept ghost, read back with its ski settings
            RaceControls.RaceGameData replay = mode.RaceWorld.GetPlayerSkier().Session;
            Assert.Equal(ghostTime, replay.TotalFinalTime());
            Assert.Equal("Kitzbuehel", replay.GetTrack().Track);
        }
    }
}
