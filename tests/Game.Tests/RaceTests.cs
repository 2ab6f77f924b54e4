using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>J14: the skier's physics on a built track. J19/J23/J24: the race's cameras, the tilt camera and the ghost fade as scene behaviours, after RootNode has started.</summary>
    [Collection("EngineLoop")]
    public class RaceTests
    {
        /// <summary>
        /// Each Boot resets the loop and the tilt so one test's scene and device do not carry into
        /// the next. It touches neither persistentDataPath nor the saved profile files.
        /// </summary>
        private static void Boot(RuntimePlatform platform)
        {
            Application.dataPath = RacePlay.Assets;
            Application.platform = platform;
            EngineLoop.Reset();
            Input.acceleration = Vector3.zero;
            EngineLoop.StartScene(typeof(RootNode));
            // One frame, so RootNode has started before a test adds its objects.
            EngineLoop.RunFrame();
        }

        private static Transform Skier(Vector3 position, float heading)
        {
            var skier = new GameObject("Skier").transform;
            skier.position = position;
            skier.rotation = Quaternion.Euler(0f, heading, 0f);
            return skier;
        }

        [Fact]
        public void J24_FirstPersonCamSitsBehindTheSkiersEyesAndTurnsWithHim()
        {
            Boot(RuntimePlatform.LinuxPlayer);
            Transform skier = Skier(new Vector3(5f, 2f, 20f), 90f);
            var cam = new GameObject("Camera").AddComponent<FirstPersonCam>();
            cam.Target = skier;
            EngineLoop.RunFrame();
            ((TargetCameraBase)cam).ApplyTransform();

            // the offset (0, 0, 0.3) is taken off along the skier's forward, which is +X at a heading of 90 degrees
            Vector3 p = cam.transform.position;
            // 5 − 0.3 = 4.7; y and z are the skier's.
            Assert.Equal(4.7f, p.x, 3);
            Assert.Equal(2f, p.y, 3);
            Assert.Equal(20f, p.z, 3);
            Assert.Equal(90f, cam.transform.eulerAngles.y, 2);

            skier.rotation = Quaternion.Euler(0f, 180f, 0f);
            EngineLoop.RunFrame();
            ((TargetCameraBase)cam).ApplyTransform();
            // Facing −Z at 180 degrees, the offset lands on +Z: 20 + 0.3 = 20.3.
            Assert.Equal(20.3f, cam.transform.position.z, 3);

            cam.Pause = true;  // a paused camera keeps where it is
            skier.position = new Vector3(50f, 2f, 20f);
            EngineLoop.RunFrame();
            ((TargetCameraBase)cam).ApplyTransform();
            // Still the x of the last unpaused frame, not the skier's new 50.
            Assert.Equal(5f, cam.transform.position.x, 3);
        }

        [Fact]
        public void J24_HelicopterCamCirclesAtItsZoomAndNeverLooksUpFromBelowTheGround()
        {
            Boot(RuntimePlatform.LinuxPlayer);
            Transform skier = Skier(new Vector3(0f, 0f, 0f), 0f);
            GameObject slope = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // Two corners give the cube bounds from y −1 to 5. The top at 5 that the camera must
            // stay above comes from here.
            slope.GetComponent<MeshFilter>().sharedMesh.vertices = new[] { new Vector3(-50f, -1f, -50f), new Vector3(50f, 5f, 50f) };
            var cam = new GameObject("Camera").AddComponent<HelicopterCam>();
            cam.GroundColliders.Add(slope);
            cam.Target = skier;
            for (int i = 0; i < 30; i++) EngineLoop.RunFrame();

            // zoom 6 (the wheel's start of 60, over 10) from the skier, looking down at it over the ground (top at 5)
            Assert.Equal(6f, Vector3.Distance(cam.transform.position, skier.position), 3);
            Vector3 toSkier = (skier.position - cam.transform.position).normalized;
            // A dot above 0.999 is within about 2.6 degrees of looking straight at the skier.
            Assert.True(Vector3.Dot(cam.transform.rotation * Vector3.forward, toSkier) > 0.999f);
            Assert.True(cam.transform.position.y > skier.position.y);
        }

        [Fact]
        public void J23_TiltCamRollsWithTheDevicesTiltOnlyOnAPhone()
        {
            Boot(RuntimePlatform.Android);
            var cam = new GameObject("Camera").AddComponent<MobileTiltCam>();
            // No damping, so the angle reaches its target in the one frame before the asserts.
            cam.Damping = 0f;
            EngineLoop.RunFrame();  // Start: it finds it runs on a phone
            cam.Enabled = true;
            Input.acceleration = new Vector3(-0.5f, 0f, 0f);
            EngineLoop.RunFrame();
            // The sign flips: an x acceleration of −0.5 gives an Angle of +0.5, shown as a roll of
            // 45 degrees.
            Assert.Equal(0.5f, cam.Angle, 3);
            Assert.Equal(45f, cam.transform.localRotation.eulerAngles.z, 2);

            cam.Enabled = false;  // switched off, it rolls back level
            // No frame runs in between, so switching off levels the roll at once.
            Assert.Equal(0f, cam.transform.localRotation.eulerAngles.z, 2);

            // Booting again resets the loop and the acceleration, so the desktop camera starts
            // from nothing the phone check left.
            Boot(RuntimePlatform.LinuxPlayer);
            var desk = new GameObject("Camera").AddComponent<MobileTiltCam>();
            EngineLoop.RunFrame();
            desk.Enabled = true;  // a desktop has no tilt: it stays off
            Input.acceleration = new Vector3(-0.5f, 0f, 0f);
            EngineLoop.RunFrame();
            Assert.False(desk.Enabled);
            // Exactly 0, compared without a precision.
            Assert.Equal(0f, desk.Angle);
        }

        [Fact]
        public void J19_GhostFadesOutAsThePlayerNearsItAndTurnsOpaqueFarAway()
        {
            Boot(RuntimePlatform.LinuxPlayer);
            Material opaque = new Material(Shader.Find("Skier")) { name = "opaque" };
            Material clear = new Material(Shader.Find("Skier")) { name = "clear", color = Color.white };
            var ghost = new GameObject("Ghost");
            ghost.AddComponent<MeshRenderer>();
            ghost.AddComponent<MaterialSwitcher>().Materials = new[] { opaque, clear };
            var blender = ghost.AddComponent<GhostAlphaBlender>();
            blender.MinDistance = 2f;
            blender.MaxDistance = 10f;
            Transform player = Skier(new Vector3(0f, 0f, 6f), 0f);
            blender.Target = player;
            EngineLoop.RunFrame();

            Renderer r = ghost.GetComponent<Renderer>();
            // Distance 6 between MinDistance 2 and MaxDistance 10 gives (6 − 2) / (10 − 2) = 0.5.
            Assert.Equal(0.5f, blender.Alpha, 3);
            // Below full alpha the switcher shows the second material, clear, with its alpha set
            // to the blend.
            Assert.Same(clear, r.sharedMaterial);
            Assert.Equal(0.5f, clear.color.a, 3);

            player.position = new Vector3(0f, 0f, 1f);  // closer than the least distance: fully clear
            EngineLoop.RunFrame();
            Assert.Equal(0f, blender.Alpha);

            player.position = new Vector3(0f, 0f, 30f);
            EngineLoop.RunFrame();
            // Beyond MaxDistance the alpha clamps to 1 and the opaque material returns.
            Assert.Equal(1f, blender.Alpha);
            Assert.Same(opaque, r.sharedMaterial);
        }
        private static ReplaySegment Segment(string name, Vector3 camera, Vector3 min, Vector3 max, int priority, ReplaySegment.CamType type)
        {
            GameObject volume = GameObject.CreatePrimitive(PrimitiveType.Cube);
            volume.name = name;
            volume.transform.position = camera;
            // Corners are given relative to the volume's position, so min and max stand as world
            // corners while the camera point is the object's position.
            volume.GetComponent<MeshFilter>().sharedMesh.vertices = new[] { min - camera, max - camera };
            ReplaySegment segment = volume.AddComponent<ReplaySegment>();
            segment.Priority = priority;
            segment.CameraType = type;
            return segment;
        }

        [Fact]
        public void J19_ReplayCameraCutsToTheSegmentTheSkierIsInAndZoomsAlongIt()
        {
            Boot(RuntimePlatform.LinuxPlayer);
            var root = new GameObject("ReplaySegments");
            ReplaySegment first = Segment("first", new Vector3(10f, 5f, 0f), new Vector3(-5f, -5f, -1f), new Vector3(5f, 5f, 50f), 0, ReplaySegment.CamType.REPLAY);
            ReplaySegment second = Segment("second", new Vector3(-10f, 5f, 75f), new Vector3(-5f, -5f, 50f), new Vector3(5f, 5f, 101f), 0, ReplaySegment.CamType.REPLAY);
            // The crash volume covers both segments and outranks them at priority 5, yet it is not
            // taken while the camera's type is REPLAY.
            ReplaySegment crash = Segment("crash", new Vector3(0f, 20f, 25f), new Vector3(-5f, -5f, -1f), new Vector3(5f, 5f, 101f), 5, ReplaySegment.CamType.CRASH);
            first.StartFov = 60f;
            first.EndFov = 30f;
            foreach (ReplaySegment s in new[] { first, second, crash }) s.transform.parent = root.transform;
            var track = new GameObject("TrackSpline").AddComponent<SplineController>();
            for (int i = 0; i <= 4; i++)
                new GameObject("p" + i).transform.parent = track.transform;
            // Five control points at z 0, 25, 50, 75 and 100, placed by child index once all
            // exist.
            for (int i = 0; i <= 4; i++)
                track.transform.GetChild(i).position = new Vector3(0f, 0f, i * 25f);

            Transform skier = Skier(new Vector3(0f, 0f, 10f), 0f);
            var camObject = new GameObject("ReplayCamera");
            Camera lens = camObject.AddComponent<Camera>();
            var cam = camObject.AddComponent<ReplayCameraControl>();
            cam.TrackSpline = track;
            cam.ReplaySegmentRoot = root;
            cam.Target = skier;
            EngineLoop.RunFrame();
            EngineLoop.RunFrame();

            Assert.Equal(new Vector3(10f, 5f, 0f), cam.transform.position);
            Assert.True(Vector3.Dot(cam.transform.rotation * Vector3.forward, (skier.position - cam.transform.position).normalized) > 0.999f);
            // At z 10 in a first segment running 0 to 50, the skier is a fifth of the way: 60 −
            // 0.2 × 30 = 54. Measured over the volume's −1 to 50 it is about 53.5, so the range
            // takes both.
            Assert.InRange(lens.fieldOfView, 51f, 55f);  // a fifth of the way through the first segment: zoomed from 60 towards 30

            skier.position = new Vector3(0f, 0f, 80f);
            EngineLoop.RunFrame();
            // Of the REPLAY volumes, z 80 lies only in the second's range of 50 to 101.
            Assert.Equal(new Vector3(-10f, 5f, 75f), cam.transform.position);

            cam.CurrentCamType = ReplaySegment.CamType.CRASH;  // the crash camera takes over where it covers the skier
            EngineLoop.RunFrame();
            Assert.Equal(new Vector3(0f, 20f, 25f), cam.transform.position);
        }

        [Fact]
        public void ModePlayReturnsToTheModeMenuOnlyOnceTheLoadingHasFinished()
        {
            // Keeps the base directory up to and including "/tests/", adds "Assets" and strips it
            // again, leaving the repository folder. The base directory must contain "/tests/" with
            // forward slashes.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(AppContext.BaseDirectory.Substring(0, AppContext.BaseDirectory.IndexOf("/tests/") + 1) + "Assets"));  // package.xml's folder
            Boot(RuntimePlatform.LinuxPlayer);
            for (int i = 0; i < 20 && !State.Get<StateGameMenuMain>().IsLateEnabled; i++) EngineLoop.RunFrame();  // until the main menu shows
            var play = new GameObject("ModePlay").AddComponent<ModePlay>();
            int menus = 0;
            play.GotoModeMenuAction = () => menus++;
            StateLoading loading = State.Get<StateLoading>();
            ControlNode.GetRoot().AddChild(loading);  // a loading again (the boot's is done)
            // A refused return is not kept for later: after the loading ends, menus stays 0 until
            // the second call makes it 1.
            play.ReturnToModeMenu();  // the bundles are still coming in: the display would flicker
            Assert.Equal(0, menus);
            // At most 20 frames; a longer loading fails the next assert.
            for (int i = 0; i < 20 && !loading.IsLoaded(); i++) EngineLoop.RunFrame();
            Assert.True(loading.IsLoaded());
            play.ReturnToModeMenu();
            Assert.Equal(1, menus);
            Assert.False(loading.IsActive());  // the loading screen is closed on the way
        }
            [Fact]
        public void J14_SkierRunsDownABuiltTrackThroughTheGate()
        {
            Boot(RuntimePlatform.LinuxPlayer);
            // the track's scene as Unity would load it: "Track" and its collision mesh "trackColl", a slope
            // 40 m wide that falls 30 m over 150 m along +z
            new GameObject("Track");
            var slope = new GameObject("trackColl");
            var mesh = new Mesh();
            // A fall of 30 m over 150 m is a slope of about 11.3 degrees (atan 0.2).
            mesh.vertices = new[] { new Vector3(-20f, 0f, -10f), new Vector3(20f, 0f, -10f), new Vector3(20f, -30f, 140f), new Vector3(-20f, -30f, 140f) };
            // Two triangles over the four corners cover the whole quad.
            mesh.triangles = new[] { 0, 2, 1, 0, 3, 2 };
            slope.AddComponent<MeshFilter>().sharedMesh = mesh;

            var world = new Http.PhysicsWorld(100f);
            world.IsReady();
            var track = new Skiing.PhysicTrackBuilder(world, "TestSlope");
            Assert.True(track.LoadOrCreate(true));
            track.RegisterObjects();

            var skier = new Skiing.SkierController(world, Magic.Game.Common.User.Weather.SUN, 7, 0, false);
            // the all-round ski (the values the ski selection offers first)
            var ski = new RaceControls.SkiSettings { FirstValue = RaceControls.SkiSettings.AllRoundFirstValue, SecondValue = RaceControls.SkiSettings.AllRoundSecondValue, ThirdValue = RaceControls.SkiSettings.AllRoundThirdValue, Track = "TestSlope", Weather = Magic.Game.Common.User.Weather.SUN };
            skier.SetTuning(ski, 1f);
            skier.PlaceOnGround(new Achievements.Vec3(0f, 0f, 0f), new Achievements.Quat(0f, 0f, 0f, 1f));
            skier.ApplySkiForce(5f);
            Achievements.Vec3 start = skier.GetBodyPosition();

            // nine seconds of the physics steps (100 a second) with the skier pushing on; a gate 50 m down the
            // slope has its flags at x = -4 and x = 4
            bool passedGate = false;
            for (int step = 0; step < 900; step++)
            {
                // Set anew before every step.
                skier.SteerInput = 1f;
                Achievements.Vec3 before = skier.GetBodyPosition();
                skier.Step();
                Achievements.Vec3 after = skier.GetBodyPosition();
                // Only the step that crosses z 50 decides. A later crossing overwrites an earlier
                // one, and with no crossing passedGate stays false.
                if (before.Z < 50f && after.Z >= 50f)
                {
                    passedGate = after.X > -4f && after.X < 4f;
                }
            }

            Achievements.Vec3 end = skier.GetBodyPosition();
            // the controller's Airborne holds whether its last ground probe found the snow under the skis
            Assert.True(skier.Airborne, "the skier keeps his skis on the snow");
            Assert.True(end.Z - start.Z > 60f, "down the slope: " + start + " -> " + end);
            // On this slope, 60 m along z falls 60 / 150 × 30 = 12 m, above the 10 m asked here.
            Assert.True(end.Y < start.Y - 10f, "downhill: " + start + " -> " + end);
            Assert.True(skier.GetVelocity().Magnitude() > 10f, "speed " + skier.GetVelocity().Magnitude());
            Assert.True(passedGate, "through the gate");
        }

        [Fact]
        public void J18_TheRaceStartsFromTheMenuRunsDownTheTrackThroughTheGatesAndFinishes()
        {
            // the Player's input: Worldcup, Training (Kitzbuehel), the start menu's Start, the tap that starts the run
            string hudAtFinish = null;
            Skiing.SkierBase.SkierStatus statusAtFinish = Skiing.SkierBase.SkierStatus.BEFORE_START;
            var errors = new System.Collections.Generic.List<string>();
            // Only errors are collected; warnings and plain logs pass.
            Action<LogType, string> onLog = (type, text) => { if (type == LogType.Error) errors.Add(text); };
            EngineLoop.LogWritten += onLog;
            try
            {
                // If the finish screen never shows within 800 frames, hudAtFinish stays null and
                // the assert below fails.
                RacePlay.BootAndPlay("race.txt", 800, frame =>
                {
                    // Only the first frame with the finish screen is recorded; later ones return
                    // at once.
                    if (hudAtFinish != null || !State.Get<StateGameRaceFinished>().IsActive()) return;
                    hudAtFinish = EngineLoop.GuiText;
                    statusAtFinish = ((Skiing.SkierBase)State.Get<ModeGameRace>().RaceWorld.GetPlayerSkier()).GetStatus();
                });
            }
            finally { EngineLoop.LogWritten -= onLog; }
            Assert.DoesNotContain(errors, e => e.Contains("physic deserialization failed!"));  // the baked track (Physic/Kitzbuehel/PhysicTrack.bytes) is read

            ModeGameRace race = State.Get<ModeGameRace>();
            Assert.True(race.IsTraining);
            Assert.True(hudAtFinish != null, "the race's finish screen shows");
            Assert.Equal(Skiing.SkierBase.SkierStatus.FINISHED, statusAtFinish);
            Skiing.SkierRun skier = race.RaceWorld.GetPlayerSkier();
            int time = skier.Session.CurrentRound().finalTime;
            Assert.InRange(time, 3000, 20000);  // 125 m down a 12 degree slope
            Assert.Contains("Guest:     " + ModeGameRace.FormatTime(time), hudAtFinish);  // the HUD shows the time
        }

        [Fact]
        public void J18_J21_ASecondLoadOfTheTrackInOneStartDrawsOneHudAndOneAdBannerAndTheMenuAfterEitherRaceNoHudText()
        {
            // two races in one start, the track loaded again for the second (Player/examples/race-two-loads.txt); between them,
            // after the finish, Escape and the start menu's Back (410), the track selection; after the second the same (825)
            int first = 0, second = 0;
            bool secondUnderWay = false;
            string menu = null, menuAgain = null;
            var errors = new System.Collections.Generic.List<string>();
            Action<LogType, string> onLog = (type, text) => { if (type == LogType.Error) errors.Add(text); };
            EngineLoop.LogWritten += onLog;
            try
            {
                RacePlay.BootAndPlay("race-two-loads.txt", 830, frame =>
                {
                    // Counts quoted texts ending in " km/h" as a measure of the HUD's texts.
                    // Frames 200 and 600 follow race-two-loads.txt's timing.
                    if (frame == 200) first = System.Text.RegularExpressions.Regex.Matches(EngineLoop.GuiText, " km/h\"").Count;
                    if (frame == 415) menu = EngineLoop.GuiText;
                    if (frame == 600) second = System.Text.RegularExpressions.Regex.Matches(EngineLoop.GuiText, " km/h\"").Count;
                    if (frame == 700) secondUnderWay = State.Get<StateGameRaceRacing>().IsActive();
                    if (frame == 830) menuAgain = EngineLoop.GuiText;  // the second race left as the first (Escape 815, Back 825)
                });
            }
            finally { EngineLoop.LogWritten -= onLog; }
            Assert.True(secondUnderWay);  // the second run is under way
            Assert.Equal(first, second);  // the HUD's texts of the track loaded again, not of both loads
            foreach (string left in new[] { menu, menuAgain })
            {
                Assert.Contains("\"Training\"", left);
                // Matches any GUIText line whose quoted text starts with something other than a
                // quote, so only empty strings may remain.
                Assert.DoesNotMatch("GUIText [^\n]*\"[^\"]", left);  // no HUD text drawn over the menu, after either race
            }
            Assert.DoesNotContain(errors, e => e.Contains("Unexpected error"));  // one AdBanner at its path
        }

        [Fact]
        public void J21_ThePauseMenuStopsTheRaceResumeCountsBackInAndRestartRunsItAnewToTheFinish()
        {
            float pausedAt = 0f;
            bool finished = false;
            string hudAtFinish = null;
            RacePlay.BootAndPlay("race-flow.txt", 900, frame =>
            {
                ModeGameRace race = State.Get<ModeGameRace>();
                switch (frame)
                {
                    // These frame numbers follow race-flow.txt's timing and move if that file
                    // changes.
                    case 151:  // the run is under way and the HUD's pause touch has opened the pause menu
                        Assert.True(State.Get<StateGameRacePaused>().IsActive());
                        Assert.True(race.IsPaused);
                        pausedAt = race.RaceWorld.GetPlayerSkier().GetTrackPosition();
                        break;
                    case 158:
                        // Exact float equality: the skier must not move at all while paused.
                        Assert.Equal(pausedAt, race.RaceWorld.GetPlayerSkier().GetTrackPosition());  // the race stands still
                        break;
                    case 200:  // Resume: the countdown runs while the race still waits
                        Assert.True(State.Get<StateGameRaceResume>().IsActive());
                        Assert.False(State.Get<StateGameRacePaused>().IsActive());
                        Assert.Equal(pausedAt, race.RaceWorld.GetPlayerSkier().GetTrackPosition());
                        break;
                    case 325:  // three seconds on, the race goes on
                        Assert.False(race.IsPaused);
                        Assert.False(State.Get<StateGameRaceResume>().IsActive());
                        Assert.NotEqual(pausedAt, race.RaceWorld.GetPlayerSkier().GetTrackPosition());
                        break;
                    case 345:  // paused again, Restart: a new run waits for its start, the pause menu is gone
                        Assert.False(State.Get<StateGameRacePaused>().IsActive());
                        Assert.True(State.Get<StateGameRaceRacing>().IsActive());
                        Assert.Equal(Skiing.SkierBase.SkierStatus.BEFORE_START, ((Skiing.SkierBase)race.RaceWorld.GetPlayerSkier()).GetStatus());
                        Assert.Contains("Guest:     00:00.000", EngineLoop.GuiText);
                        break;
                }
                // Only after frame 345, so the finish taken is the restarted run's.
                if (frame > 345 && !finished && State.Get<StateGameRaceFinished>().IsActive())
                {
                    finished = true;
                    hudAtFinish = EngineLoop.GuiText;
                }
            });
            Assert.True(finished, "the restarted run finishes");
            ModeGameRace ended = State.Get<ModeGameRace>();
            Assert.Contains("Guest:     " + ModeGameRace.FormatTime(ended.RaceWorld.GetPlayerSkier().Session.CurrentRound().finalTime), hudAtFinish);
        }

        /// <summary>J49: the validator from its start (the Player's --platform Android --mode ModeGameValidation,...) logs in as
        /// the admin, fetches the track's unchecked games, replays each, passes Anna's straight one and disqualifies Ben's, sent
        /// with another time than his data's, and sends both verdicts.</summary>
        [Fact]
        public void J49_TheValidatorPassesTheStraightGameAndDisqualifiesTheOneWhoseTimeDoesNotMatchItsData()
        {
            var server = new GameServer.GhostServer();
            // The stored password is EncodeValue of the same text the mode string passes plainly
            // as AdminPass.
            server.AddPlayer("admin", App.Core.Global.EncodeValue("secret"));
            // the data of the qualifications that Anna and Ben raced (6.165 s each), as their sendgame lines carried it
            server.AddGame(server.AddPlayer("Anna", "a1"), 1, 6165, "wj5NCjEIlTAYPCCVMCohCAISABICGAESAhgCEgIYAxICGAQSAhgFKgcaBRUzI/O/QPcOSLtyIhhDRWNTREJnT0lBbExhSFo1WW5SbmEyVnQIkQMqC8I+CCACOAFICmABMg4KABIAGAEiBEFubmEqADgBQAE\\61");
            // The first game is sent with the same time as its data. This one is sent with 5000,
            // which its replay does not match, so it gets level −1 below while the first gets 2.
            server.AddGame(server.AddPlayer("Ben", "b1"), 1, 5000, "wj5NCjEIlTAYPCCVMCohCAISABICGAESAhgCEgIYAxICGAQSAhgFKgcaBRUzI/O/QPcOSLtyIhhDRWNTREJnT0lBbExhSFo1WW5SbmEyVnQIvQUqA8I+ADINCgASABgBIgNCZW4qADgBQAE\\61");
            Player.ModeStart.Pending = "ModeGameValidation,AdminUser=admin,AdminPass=secret,CurrentTrackName=Kitzbuehel,CurrentTrackId=1,CurrentWeather=SUN,"
                + "CurrentGameMode=DEFAULT,CurrentTournamentId=-1,MaxQuantity=10,QualifiedMinPosition=1,QualifiedMaxPosition=10";
            string output = PluginBootTests.RunOnDevice(server, "validation.txt", 300);

            Assert.Contains("network receive: authorize;0;0;admin;", output);
            Assert.Contains("validation failed, nick=Ben, final time does not match (server time 5000, replay time 6165", output);
            Assert.Contains("validation succeeded, nick=Anna", output);
            Assert.Contains("command=setcheckedgame&track=1&weather=0&nick=Ben&level=-1", output);
            Assert.Contains("command=setcheckedgame&track=1&weather=0&nick=Anna&level=2", output);
            Assert.Contains("validation finished, no unchecked games left", output);
        }

        /// <summary>J49 with KeepDisqualified: the disqualified game stays unchecked on the server, and the one run judges the
        /// others after it.</summary>
        [Fact]
        public void J49_KeepingTheDisqualifiedGameUncheckedTheValidatorJudgesEveryOtherUncheckedGameInOneRun()
        {
            const string Data = "wj5NCjEIlTAYPCCVMCohCAISABICGAESAhgCEgIYAxICGAQSAhgFKgcaBRUzI/O/QPcOSLtyIhhDRWNTREJnT0lBbExhSFo1WW5SbmEyVnQIvQUqA8I+ADINCgASABgBIgNCZW4qADgBQAE\\61";
            var server = new GameServer.GhostServer();
            server.AddPlayer("admin", App.Core.Global.EncodeValue("secret"));
            // All three share one data string, and only this game's sent time differs from it. It
            // is added before the others, so the run must go past it to judge them.
            server.AddGame(server.AddPlayer("Ben", "b1"), 1, 5000, Data);  // his data's time is 6.165 s: the first, disqualified
            server.AddGame(server.AddPlayer("Anna", "a1"), 1, 6165, Data);
            server.AddGame(server.AddPlayer("Cleo", "c1"), 1, 6165, Data);
            Player.ModeStart.Pending = "ModeGameValidation,AdminUser=admin,AdminPass=secret,CurrentTrackName=Kitzbuehel,CurrentTrackId=1,CurrentWeather=SUN,"
                + "CurrentGameMode=DEFAULT,CurrentTournamentId=-1,MaxQuantity=10,QualifiedMinPosition=1,QualifiedMaxPosition=10,KeepDisqualified=true";
            string output = PluginBootTests.RunOnDevice(server, "validation.txt", 100);

            // No setcheckedgame line for it at all, not even level −1.
            Assert.DoesNotContain("nick=Ben&level", output);  // kept unchecked
            Assert.Contains("command=setcheckedgame&track=1&weather=0&nick=Anna&level=2", output);
            Assert.Contains("command=setcheckedgame&track=1&weather=0&nick=Cleo&level=2", output);
            Assert.Contains("validation finished, no unchecked games left", output);
        }

        /// <summary>J49: the check belongs to the game, not to the player: Ben's game checked, his faster game sent on the track
        /// after it (replacing his ghost) is unchecked, and the validator's next fetch offers it and sends its verdict.</summary>
        [Fact]
        public void J49_APlayersFasterGameSentAfterHisCheckedOneIsOfferedToTheValidator()
        {
            const string Mode = "ModeGameValidation,AdminUser=admin,AdminPass=secret,CurrentTrackName=Kitzbuehel,CurrentTrackId=1,CurrentWeather=SUN,"
                + "CurrentGameMode=DEFAULT,CurrentTournamentId=-1,MaxQuantity=10,QualifiedMinPosition=1,QualifiedMaxPosition=10";
            var server = new GameServer.GhostServer();
            server.AddPlayer("admin", App.Core.Global.EncodeValue("secret"));
            GameServer.GhostServer.Player ben = server.AddPlayer("Ben", "b1");
            // his qualification tilted right before the finish (6.277 s), as its sendgame line carried it
            server.AddGame(ben, 1, 6277, "wj5lCkkIhTEYPCCFMSo5CAISABICGAESAhgCEgIYAxICGAQSAhgFEg0IkgEQkgEYASXNzMw+EgcImwEQCRgBKgcaBRUzI/O/QPcOSPRxIhhDRWNTREJnT0lBbExhSFo1WW5SbmEyVnQIkQMqA8I+ADINCgASABgBIgNCZW4qADgBQAE\\61");
            Player.ModeStart.Pending = Mode;
            Assert.Contains("command=setcheckedgame&track=1&weather=0&nick=Ben&level=2", PluginBootTests.RunOnDevice(server, "validation.txt", 100));

            // then his straight one (6.165 s)
            server.AddGame(ben, 1, 6165, "wj5NCjEIlTAYPCCVMCohCAISABICGAESAhgCEgIYAxICGAQSAhgFKgcaBRUzI/O/QPcOSLtyIhhDRWNTREJnT0lBbExhSFo1WW5SbmEyVnQIvQUqA8I+ADINCgASABgBIgNCZW4qADgBQAE\\61");
            // The mode string is set again before each run.
            Player.ModeStart.Pending = Mode;
            string output = PluginBootTests.RunOnDevice(server, "validation.txt", 100);
            // The second fetch lists the 6165 game even though the player's earlier game is
            // checked.
            Assert.Contains("getuncheckedgames;0;Ben,6165,", output);
            Assert.Contains("validation succeeded, nick=Ben", output);
            Assert.Contains("command=setcheckedgame&track=1&weather=0&nick=Ben&level=2", output);
        }

        /// <summary>J49 on a desktop: the desktop skier's sound controller finds the scene's desktop sounds, so the validator
        /// replays the unchecked game and sends its verdict.</summary>
        [Fact]
        public void J49_OnADesktopTheValidatorReplaysWithTheDesktopSkierSoundsAndSendsItsVerdict()
        {
            var server = new GameServer.GhostServer();
            server.AddPlayer("admin", App.Core.Global.EncodeValue("secret"));
            server.AddGame(server.AddPlayer("Ben", "b1"), 1, 5000, "wj5NCjEIlTAYPCCVMCohCAISABICGAESAhgCEgIYAxICGAQSAhgFKgcaBRUzI/O/QPcOSLtyIhhDRWNTREJnT0lBbExhSFo1WW5SbmEyVnQIvQUqA8I+ADINCgASABgBIgNCZW4qADgBQAE\\61");
            Player.ModeStart.Pending = "ModeGameValidation,AdminUser=admin,AdminPass=secret,CurrentTrackName=Kitzbuehel,CurrentTrackId=1,CurrentWeather=SUN,"
                + "CurrentGameMode=DEFAULT,CurrentTournamentId=-1,MaxQuantity=10,QualifiedMinPosition=1,QualifiedMaxPosition=10";
            // Program.Run is called directly here, so Play's setup is repeated by hand. The
            // relative input path below needs the current directory set here.
            Application.dataPath = RacePlay.Assets;
            Application.platform = RuntimePlatform.LinuxPlayer;
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "validation-" + Path.GetRandomFileName());
            Directory.SetCurrentDirectory(Path.GetDirectoryName(RacePlay.Assets));
            var output = new StringWriter();
            using (var host = new GameServer.GameServerHost(server, 0))
            {
                Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:" + host.Port);
                try { Player.Program.Run("RootNode", 200, Player.InputScript.Parse(File.ReadAllLines("Player/examples/validation.txt")), output); }
                finally { Environment.SetEnvironmentVariable("GAME_SERVER", null); }
            }
            Assert.DoesNotContain("[Exception]", output.ToString());
            Assert.Contains("command=setcheckedgame&track=1&weather=0&nick=Ben&level=-1", output.ToString());
        }

        /// <summary>The scene's game mode stays the validation's (ModeRace's Initialize starts a race in DEFAULT): the unchecked
        /// games are asked of the mode's race class.</summary>
        [Fact]
        public void TheValidationFetchesTheGamesOfTheScenesGameMode()
        {
            var server = new GameServer.GhostServer();
            server.AddPlayer("admin", App.Core.Global.EncodeValue("secret"));
            // Without CurrentWeather and the qualified positions, the request carries weather=0,
            // minrankingpos=0 and maxrankingpos=0.
            Player.ModeStart.Pending = "ModeGameValidation,AdminUser=admin,AdminPass=secret,CurrentTrackName=Kitzbuehel,CurrentTrackId=1,"
                + "CurrentGameMode=MINIMODE_ROWDY,CurrentTournamentId=-1,MaxQuantity=10";
            string output = PluginBootTests.RunOnDevice(server, "validation.txt", 40);

            Assert.Contains("command=getuncheckedgames&track=1&weather=0&minrankingpos=0&maxrankingpos=0&maxlevel=0&maxquantity=10&raceclass=5", output);
        }
    }
}
