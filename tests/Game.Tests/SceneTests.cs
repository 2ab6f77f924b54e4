/*
 * Boots a scripted engine loop with RootNode as the start scene, then builds scene objects by hand
 * or plays recorded input through the whole game, and steps frames to check how the scene
 * behaviours act. Most tests call Boot first; it resets the static EngineLoop, starts the scene,
 * runs one frame and returns the log lines written from then on. The helpers below give each test
 * a tagged main camera, flat quads with a chosen triangle count, one-colour textures and audio
 * sources placed under the sound group manager. The race tests play an input script for a number
 * of frames through RacePlay and then read the resulting state through State.Get. Static state
 * such as Screen.width, log handlers, user config and saved files is set back afterwards so the
 * next test's boot starts from the same ground, and the "EngineLoop" collection keeps xUnit from
 * running these tests in parallel with others in that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Configuration;
using App.Core;
using AppConfig;
using CustomAvatar;
using Results;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>J41-J44: the scene behaviours (avatar textures, decals, LOD, shadow blobs, image effects, sound, FPS display)
    /// in a scene made as a Unity scene holds it, after RootNode has started.</summary>
    [Collection("EngineLoop")]
    public class SceneTests
    {
        /// <summary>
        /// Each log line arrives in the returned list as its type, a space and its text, e.g.
        /// "Warning Could not find ...", so callers can search by prefix; the handler is added
        /// before the scene starts, so the scene's start-up lines are caught too.
        /// </summary>
        private static List<string> Boot()
        {
            // Set before StartScene so RootNode's start-up sees the race assets folder and the
            // Linux player platform.
            Application.dataPath = RacePlay.Assets;
            Application.platform = RuntimePlatform.LinuxPlayer;
            var log = new List<string>();
            EngineLoop.Reset();
            EngineLoop.LogWritten += (type, text) => log.Add(type + " " + text);
            EngineLoop.StartScene(typeof(RootNode));
            // One frame lets the started scene run its first update before the test adds its own
            // objects.
            EngineLoop.RunFrame();
            return log;
        }

        /// <summary>
        /// Unity's Camera.main looks for the "MainCamera" tag, so behaviours that use the main
        /// camera pick up this one.
        /// </summary>
        private static Camera MainCamera(Vector3 position)
        {
            var go = new GameObject("Main Camera") { tag = "MainCamera" };
            go.transform.position = position;
            return go.AddComponent<Camera>();
        }

        /// <summary>
        /// The quad lies flat in the XZ plane from -1 to 1 on both axes, so a scale of 10 at
        /// position (10, 0, 10) covers x and z from 0 to 20. The triangle index array is all zeros
        /// and only its length counts: 100 triangles against 10 gives the LOD test its order.
        /// </summary>
        private static GameObject MeshObject(string name, Vector3 position, int triangles)
        {
            var go = new GameObject(name);
            go.transform.position = position;
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh
            {
                vertices = new[] { new Vector3(-1f, 0f, -1f), new Vector3(1f, 0f, -1f), new Vector3(1f, 0f, 1f), new Vector3(-1f, 0f, 1f) },
                triangles = new int[triangles * 3]
            };
            go.AddComponent<MeshRenderer>();
            return go;
        }

        /// <summary>
        /// Writes w * h copies of one colour, e.g. 16 pixels for a 4 by 4 texture.
        /// </summary>
        private static Texture2D Filled(string name, int w, int h, Color32 c)
        {
            var t = new Texture2D(w, h) { name = name };
            t.SetPixels32(Enumerable.Repeat(c, w * h).ToArray());
            return t;
        }

        [Fact]
        public void J41_AvatarFeatureSelectionSwitchesTheTextureOfItsMaterialsAndKeepsIt()
        {
            Boot();
            Texture2D red = Filled("red", 2, 2, new Color32(255, 0, 0, 255)), blue = Filled("blue", 2, 2, new Color32(0, 0, 255, 255));
            var helmet = new Material(Shader.Find("Skier")) { mainTexture = red };
            var skier = new GameObject("Skier");
            skier.AddComponent<MeshRenderer>().sharedMaterial = helmet;
            var switcher = skier.AddComponent<AvatarFeatureTextureSwitcher>();  // brings its MaterialSwitcher
            switcher.Id = FeatureId.Helmet;
            switcher.OriginalTexture = red;
            switcher.Textures = new List<Texture> { red, blue };

            // The feature gets its switchers by reading them back from the object, so it holds the
            // same switcher the test set up.
            var feature = new AvatarFeature { Id = FeatureId.Helmet, TextureSwitchers = skier.GetComponents<AvatarFeatureTextureSwitcher>() };
            // Two textures give two variations, so valid indices are 0 and 1.
            feature.EnsureVariationCount(feature.TextureSwitchers[0].Textures.Count);
            feature.SetSelectedIndex(5);  // clamped to the last variation
            // A new index marks the feature dirty until ApplySwitchers runs.
            Assert.True(feature.IsDirty());
            // Applying puts the selected texture on the shared material and also records it as the
            // switcher's OriginalTexture, so the choice is kept as the new starting point.
            feature.ApplySwitchers(true);

            // Index 5 against two variations ends as 1, the last one.
            Assert.Equal(1, feature.GetSelectedIndex());
            Assert.False(feature.IsDirty());
            Assert.Same(blue, helmet.mainTexture);
            Assert.Same(blue, switcher.OriginalTexture);
            feature.SetSelectedIndex(1);  // the same choice again: nothing to apply
            Assert.False(feature.IsDirty());
        }

        [Fact]
        public void TextureBlenderOverwritesFromTheTopAndBlendsColourByThePatchAlpha()
        {
            // Black 4 by 4 target: every pixel not drawn on stays (0, 0, 0, 255).
            Texture2D target = Filled("dress", 4, 4, new Color32(0, 0, 0, 255));
            Texture2D solid = Filled("number", 2, 1, new Color32(200, 100, 50, 255));
            Texture2D half = Filled("logo", 1, 1, new Color32(255, 255, 255, 128));
            var blender = new TextureBlender(target);
            blender.Start();
            // Patch positions count from the top row, while GetPixels32 counts rows from the
            // bottom, so top row x 1 is array index 1 + 3 * 4 = 13.
            blender.DrawPatch(solid, 1, 0, TextureBlender.BlendMode.Overwrite);        // top row, from the left + 1
            // Half-alpha white over black: 255 * 128 / 255 gives 128 in each colour channel, while
            // the target's alpha stays 255.
            blender.DrawPatch(half, 0, 3, TextureBlender.BlendMode.BlendColorByAlpha); // bottom row
            // Changes reach the texture only on Commit; one Commit gives exactly one apply on the
            // target.
            blender.Commit(true);

            Color32[] p = target.GetPixels32();
            Assert.Equal(new Color32(200, 100, 50, 255).ToString(), p[1 + 3 * 4].ToString());  // rows count from the bottom
            // Index 12 is the top row's first pixel, left of where the solid patch starts, so it
            // is still black.
            Assert.Equal(new Color32(0, 0, 0, 255).ToString(), p[0 + 3 * 4].ToString());
            Assert.Equal(new Color32(128, 128, 128, 255).ToString(), p[0].ToString());
            Assert.Equal(1, target.AppliedCount);
        }

        [Fact]
        public void J42_DecalMeshIsBuiltFromItsStripesInView()
        {
            Boot();
            // The camera sits at z -10 facing +z, so the first stripe ahead of it is in view and
            // the second, around z -40, is behind it.
            MainCamera(new Vector3(0f, 5f, -10f));
            var decals = new GameObject("Ski tracks (DecalMesh)").AddComponent<DecalMesh>();  // brings MeshFilter and MeshRenderer
            var stripe = new DecalStripe(40, 40, 0.5f, 1f, 4f, 20f, 1f, true);
            // Five points at z 0, 1.5, 3, 4.5 and 6 lay the stripe along the z axis with
            // Vector3.right as its side direction.
            for (float z = 0f; z <= 6f; z += 1.5f) stripe.Update(new Vector3(0f, 0f, z), Vector3.right);
            decals.AddDecal(stripe);
            var behind = new DecalStripe(8, 8, 0.5f, 1f, 4f, 20f, 1f, true);
            // Three points at z -40, -41.5 and -43.
            for (float z = 0f; z <= 3f; z += 1.5f) behind.Update(new Vector3(0f, 0f, -40f - z), Vector3.right);
            decals.AddDecal(behind);
            // The frame rebuilds the decal mesh from the stripes that are in view.
            EngineLoop.RunFrame();

            Mesh mesh = decals.GetComponent<MeshFilter>().mesh;
            // Six indices are one quad, two triangles.
            Assert.True(stripe.IndexCount >= 6);
            Assert.Equal(stripe.VertexCount, mesh.vertices.Length);
            // The stripe's triangle buffer can be longer than it uses, so only its first
            // IndexCount entries are compared with the mesh.
            Assert.Equal(stripe.GetTriangles().Take(stripe.IndexCount), mesh.triangles);
            Assert.True(stripe.IsInView);
            Assert.False(behind.IsInView);  // behind the camera: left out of the mesh

            // The mesh is emptied only on the next frame's rebuild.
            decals.RemoveDecals(true);
            EngineLoop.RunFrame();
            Assert.Empty(mesh.vertices);
        }

        [Fact]
        public void DecalStripeHeadFollowsUntilItsSegmentIsTooLongOrBends()
        {
            var stripe = new DecalStripe(40, 40, 1f, 2f, 10f, 30f, 1f, true);
            // Points ahead along z with Vector3.right as the side direction; the first two points
            // give one segment of four vertices.
            stripe.Update(new Vector3(0f, 0f, 0f), Vector3.right);
            stripe.Update(new Vector3(0f, 0f, 3f), Vector3.right);
            Assert.Equal(4, stripe.VertexCount);
            stripe.Update(new Vector3(0f, 0f, 4f), Vector3.right);  // straight on: the newest pair moves along
            Assert.Equal(4, stripe.VertexCount);
            Assert.Equal(4f, stripe.GetVertices()[2].z);
            // The pair before sits at z 0, and 11 - 0 = 11 is more than 10, so the head pair stays
            // at 11 and a new pair is started.
            stripe.Update(new Vector3(0f, 0f, 11f), Vector3.right);  // longer than 10 from the pair before: a new pair
            Assert.Equal(6, stripe.VertexCount);
            // Two segments of two triangles each give 12 indices.
            Assert.Equal(12, stripe.IndexCount);
            // From z 11 to (2.5, 12) the path turns by about 68 degrees, more than 30.
            stripe.Update(new Vector3(2.5f, 0f, 12f), Vector3.right);  // a bend sharper than 30 degrees: a new pair
            Assert.Equal(8, stripe.VertexCount);
            // The expected box fits pairs reaching 0.5 to each side along x: x from -0.5 to 3.0
            // and z from 0 to 12 give centre (1.25, 0, 6) and size (3.5, 0, 12); every point is at
            // y 0, so the height is 0.
            Assert.Equal(new Bounds(new Vector3(1.25f, 0f, 6f), new Vector3(3.5f, 0f, 12f)).ToString(), stripe.BoundingBox.ToString());
        }

        [Fact]
        public void J42_LevelOfDetailSwitchesItsLevelsWithCameraDistance()
        {
            Boot();
            // These static fields outlive a test, so they are cleared to keep an earlier test's
            // camera from being used instead of the one made next.
            LevelOfDetail.CameraMain = null;
            LevelOfDetail.CameraTransform = null;
            Camera cam = MainCamera(new Vector3(0f, 0f, -5f));
            var tree = new GameObject("Tree");
            GameObject high = MeshObject("Tree LOD0", Vector3.zero, 100), low = MeshObject("Tree LOD1", Vector3.zero, 10);
            high.transform.parent = tree.transform;
            low.transform.parent = tree.transform;
            var lod = tree.AddComponent<LevelOfDetail>();
            lod.AddLodRoot(low.transform);
            lod.AddLodRoot(high.transform);  // ordered by triangles: high first
            // With the camera 5 from the tree, 5 is under 20 and the first level shows; at 30 it
            // is past 20 but under 1000, so the second level shows.
            lod.Distances = new List<float> { 20f, 1000f };
            EngineLoop.RunFrame();
            Assert.Same(high.transform, lod.LodRoot[0]);
            Assert.True(high.GetComponent<MeshRenderer>().enabled);
            Assert.False(low.GetComponent<MeshRenderer>().enabled);

            cam.transform.position = new Vector3(0f, 0f, -30f);
            EngineLoop.RunFrame();
            Assert.False(high.GetComponent<MeshRenderer>().enabled);
            Assert.True(low.GetComponent<MeshRenderer>().enabled);

            // Against Unity's default field of view of 60, 20 makes the distance 30 count as 10,
            // under the first limit of 20.
            cam.fieldOfView = 20f;  // zoomed in: the object counts as three times nearer
            EngineLoop.RunFrame();
            Assert.True(high.GetComponent<MeshRenderer>().enabled);
        }

        [Fact]
        public void J42_ShadowBlobFollowsTheGroundUnderItsSourceInTheShadowDecalMesh()
        {
            List<string> log = Boot();
            MainCamera(new Vector3(0f, 5f, -10f));
            var blobs = new GameObject("ShadowBlobs (DecalMesh)").AddComponent<DecalMesh>();
            GameObject ground = MeshObject("Track", Vector3.zero, 2);
            // The ground quad spans x and z from -20 to 20, well under the skier at (2, 1.5, 3).
            ground.transform.localScale = new Vector3(20f, 1f, 20f);
            ground.AddComponent<Collider>();
            var skier = new GameObject("Skier");
            skier.transform.position = new Vector3(2f, 1.5f, 3f);
            GameObject blob = MeshObject("Blob", Vector3.zero, 2);
            // Alpha 0.5 is what the decal's vertex colours carry: 0.5 * 255 rounds to 128.
            blob.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Shadow")) { color = new Color(0f, 0f, 0f, 0.5f) };
            var caster = blob.AddComponent<ShadowBlobCaster>();
            caster.Source = skier.transform;
            // The blob is placed by hitting these objects' colliders below its source.
            caster.SetTrackColliders(new List<GameObject> { ground });
            // Two frames: the caster places its decal and the decal mesh builds from it.
            EngineLoop.RunFrame();
            EngineLoop.RunFrame();

            Assert.False(blob.GetComponent<MeshRenderer>().enabled);  // the decal shows the blob now
            Mesh mesh = blobs.GetComponent<MeshFilter>().mesh;
            Assert.Equal(4, mesh.vertices.Length);
            Vector3 centre = mesh.vertices.Aggregate(Vector3.zero, (a, v) => a + v) / 4f;
            Assert.Equal(2f, centre.x, 3);
            Assert.Equal(0.1f, centre.y, 3);  // just above the ground hit under the skier
            Assert.Equal(3f, centre.z, 3);
            Assert.Equal(128, mesh.colors32[0].a);
            // The decal object carries the same name as the race's shadow decal mesh; no "Could
            // not find" warning means the caster found it.
            Assert.DoesNotContain(log, l => l.StartsWith("Warning Could not find"));

            caster.enabled = false;  // its decal leaves the mesh
            EngineLoop.RunFrame();
            Assert.Empty(mesh.vertices);

            caster.enabled = true;  // enabled again, its new decal goes back in
            EngineLoop.RunFrame();
            // The order matters: one frame is not enough after enabling, because the older decal
            // mesh builds before the caster has put its decal back.
            EngineLoop.RunFrame();  // the decal mesh, older, builds before the caster moves its decal
            Assert.Equal(4, blobs.GetComponent<MeshFilter>().mesh.vertices.Length);
        }

        [Fact]
        public void FeatureMapReadsThePixelUnderAPositionWithinItsMesh()
        {
            Boot();
            GameObject ground = MeshObject("Slope", new Vector3(10f, 0f, 10f), 2);
            // 20 units over a 4 by 4 bitmap is 5 units a pixel.
            ground.transform.localScale = new Vector3(10f, 1f, 10f);  // x and z from 0 to 20: 5 units a pixel
            Texture2D bitmap = Filled("features", 4, 4, new Color32(0, 0, 0, 255));
            bitmap.SetPixel(0, 0, Color.red);
            bitmap.SetPixel(3, 0, Color.green);
            var map = ground.AddComponent<FeatureMap>();  // Awake: no bounds yet without a bitmap
            map.Bitmap = bitmap;
            // Bounds are worked out only here, once the bitmap is set, since Awake ran without
            // one.
            map.InitializeBounds();

            Color c;
            Assert.True(map.GetFeature(new Vector2(17.5f, 17.5f), out c));  // flipped both ways: the far corner is pixel 0, 0
            Assert.Equal(Color.red, c);
            Assert.True(map.GetFeature(new Vector2(2.5f, 17.5f), out c));
            Assert.Equal(Color.black, c);
            // x 25 is past the mesh's far edge at 20.
            Assert.False(map.GetFeature(new Vector2(25f, 5f), out c));  // outside the mesh
            map.FlipHorizontal = map.FlipVertical = false;
            Assert.True(map.GetFeature(new Vector2(2.5f, 2.5f), out c));
            Assert.Equal(Color.red, c);
            // Without flips, 17.5 / 5 = 3.5 falls in column 3 and z 2.5 in row 0, which is the
            // green pixel.
            Assert.True(map.GetFeature(new Vector2(17.5f, 2.5f), out c));
            Assert.Equal(Color.green, c);
            // The last argument asks for a blend between neighbours: 16.25 / 5 = 3.25 lies past
            // column 3, the last one, so the value stays green.
            Assert.True(map.GetFeature(new Vector2(16.25f, 0f), out c, true));  // in the last column: still green
            Assert.Equal(Color.green, c);
            // 13.75 / 5 = 2.75 is three quarters of the way from black column 2 to green column 3,
            // giving green 0.75.
            Assert.True(map.GetFeature(new Vector2(13.75f, 0f), out c, true));  // three quarters of the way to the green pixel
            Assert.Equal(0.75f, c.g, 3);
        }

        [Fact]
        public void ObjectTrackerLogsWhatWasMadeSinceItsSnapshot()
        {
            List<string> log = Boot();
            var tracker = State.Get<ObjectTracker>();
            // Objects that exist at the snapshot are not reported later.
            tracker.TakeSnapshot();
            var extra = new GameObject("Leaked").AddComponent<Camera>();
            tracker.LogObjectsSinceSnapshot();
            // The new camera's object also brings a Transform, so two new objects are expected,
            // each logged once as an error with its type and instance ID.
            Assert.Single(log, l => l.StartsWith("Error") && l.Contains("(UnityEngine.Camera) ID: " + extra.GetInstanceID()));
            Assert.Single(log, l => l.StartsWith("Error") && l.Contains("(UnityEngine.Transform)"));
        }

        [Fact]
        public void J42_ImageEffectChainRendersTheCamerasIntoItsTextureAndTheFinalBlitShowsIt()
        {
            Boot();
            Camera world = MainCamera(new Vector3(0f, 0f, -10f));
            var chain = world.gameObject.AddComponent<ImageEffectChain>();
            chain.Cameras = new List<Camera> { world };
            var screen = new GameObject("Screen camera").AddComponent<Camera>();
            screen.gameObject.AddComponent<FinalBlitToScreen>().ImageEffectChain = chain;
            // Two frames: one for the chain to make its texture and one for the final blit to pass
            // it on as the screen source.
            EngineLoop.RunFrame();
            EngineLoop.RunFrame();

            RenderTexture target = world.targetTexture;
            Assert.NotNull(target);
            Assert.Equal(Screen.width, target.width);
            Assert.Same(target, chain.TargetTexture);
            Assert.Same(target, Graphics.ScreenSource);

            // Screen.width is shared by every test, so the finally block sets it back to 1024.
            Screen.width = 640;  // a new size makes a new texture
            try
            {
                EngineLoop.RunFrame();
                Assert.Equal(640, world.targetTexture.width);
                chain.enabled = false;
                // Disabling the chain clears the camera's target at once, without another frame.
                Assert.Null(world.targetTexture);
            }
            finally
            {
                Screen.width = 1024;
            }
        }

        /// <summary>
        /// Parenting the sound under the manager's object lets the manager find it when it
        /// initializes; the clip length is in seconds.
        /// </summary>
        private static ScriptSoundGroup Sound(GameObject parent, string name, SoundGroupManager.SoundGroup group, float length)
        {
            var go = new GameObject(name);
            go.transform.parent = parent.transform;
            go.AddComponent<AudioSource>().clip = new AudioClip(name, length);
            var sound = go.AddComponent<ScriptSoundGroup>();
            sound.SoundGroup = group;
            return sound;
        }

        [Fact]
        public void SoundGroupsChangeVolumeAndACollisionPlaysTheLoudestSoundItExceeds()
        {
            Boot();
            var manager = State.Get<SoundGroupManager>();
            ScriptSoundGroup music = Sound(manager.gameObject, "Music", SoundGroupManager.SoundGroup.MUSIC, 60f);
            ScriptSoundGroup soft = Sound(manager.gameObject, "Bump", SoundGroupManager.SoundGroup.PLAYER, 0.5f);
            ScriptSoundGroup hard = Sound(manager.gameObject, "Crash", SoundGroupManager.SoundGroup.PLAYER, 0.5f);
            ControlNode.GetRoot().AddChild(manager);  // activated: Initialize collects its sound groups

            // Only the MUSIC group changes; the PLAYER sounds keep their volume of 1.
            manager.ApplyVolume(SoundGroupManager.SoundGroup.MUSIC, 0.25f);
            Assert.Equal(0.25f, music.AudioSource.volume);
            Assert.Equal(1f, hard.AudioSource.volume);
            manager.SetMaxVolume(SoundGroupManager.SoundGroup.PLAYER, 0.5f);
            Assert.Equal(0.5f, hard.AudioSource.volume);
            // Muting zeroes what the sources play and what GetVolume reports, but unmuting brings
            // back the group volume of 0.25.
            manager.SetMuted(true);
            Assert.Equal(0f, music.AudioSource.volume);
            Assert.Equal(0f, manager.GetVolume(SoundGroupManager.SoundGroup.MUSIC));
            manager.SetMuted(false);
            Assert.Equal(0.25f, music.AudioSource.volume);

            var fence = new GameObject("Fence").AddComponent<CollisionSound>();
            fence.Sounds = new List<ScriptSoundGroup> { soft, hard };
            // Each trigger value pairs with the sound at the same index: above 1 the bump, above 5
            // the crash.
            fence.VelocityTriggerValue = new List<float> { 1f, 5f };
            // A relative velocity of 7 is past both triggers, and the louder of the two, the
            // crash, is played.
            EngineLoop.Collide(fence.gameObject, new Collision { relativeVelocity = new Vector3(0f, 0f, 7f) });
            Assert.True(hard.IsPlaying);
            Assert.False(soft.IsPlaying);
            // Speed 3 passes only the bump's trigger, yet nothing starts while the crash still
            // plays.
            EngineLoop.Collide(fence.gameObject, new Collision { relativeVelocity = new Vector3(0f, 0f, 3f) });  // quieter while the crash plays
            Assert.Equal(0, soft.AudioSource.PlayCount);
            for (int i = 0; i < 30; i++) EngineLoop.RunFrame();  // the crash is over
            EngineLoop.Collide(fence.gameObject, new Collision { relativeVelocity = new Vector3(0f, 0f, 3f) });
            Assert.True(soft.IsPlaying);
            EngineLoop.Collide(fence.gameObject, new Collision { relativeVelocity = new Vector3(0f, 0f, 0.5f) });  // below every trigger
            Assert.True(soft.IsPlaying);
            // Across all four collisions the crash played once.
            Assert.Equal(1, hard.AudioSource.PlayCount);
        }

        [Fact]
        public void SoundFadeInRisesToItsVolumeAndFadeOutStops()
        {
            Boot();
            var manager = State.Get<SoundGroupManager>();
            ScriptSoundGroup wind = Sound(manager.gameObject, "Wind", SoundGroupManager.SoundGroup.AMBIENCE, 100f);
            wind.AudioSource.loop = true;
            ControlNode.GetRoot().AddChild(manager);
            // The fade starts the source from volume 0 and raises it frame by frame.
            wind.PlayFadeIn(0.2f);
            Assert.Equal(0f, wind.AudioSource.volume);
            EngineLoop.RunFrame();
            Assert.Equal(0.1f, wind.AudioSource.volume, 3);
            for (int i = 0; i < 10; i++) EngineLoop.RunFrame();
            // The fade ends once the source reaches the sound's own Volume of 1.
            Assert.False(wind.mFadeIsRunning);
            Assert.Equal(1f, wind.AudioSource.volume, 3);  // not beyond its volume
            Assert.True(wind.IsPlaying);

            // After the fade out the source is stopped and its volume goes back to the sound's
            // Volume, ready for the next play.
            wind.FadeOut(0.1f);
            for (int i = 0; i < 10; i++) EngineLoop.RunFrame();
            Assert.False(wind.AudioSource.isPlaying);
            Assert.False(wind.IsPlaying);
            Assert.Equal(1f, wind.Volume, 3);  // back to its volume for the next play
        }

        [Fact]
        public void ScriptRestartTakesTheControlTreeApartKeepsTheRootAndLoadsTheInitScene()
        {
            Boot();
            ControlNode root = ControlNode.GetRoot();
            ControlNode parent = new GameObject("Parent").AddComponent<ControlNode>(), child = new GameObject("Child").AddComponent<ControlNode>();
            root.AddChild(parent);
            parent.AddChild(child);
            // The restart runs on the next frame.
            new GameObject("Restart").AddComponent<ScriptRestart>();
            EngineLoop.RunFrame();

            Assert.Empty(root.ChildList);  // no destroyed node is left in the tree
            // Unity's bool conversion of an object is false once it has been destroyed.
            Assert.False(parent);
            Assert.False(child);
            Assert.True(root && root.IsActive());
            Assert.Equal("Init__PRECACHED__", Application.loadedLevelName);
        }

        [Fact]
        public void PixelsAskThePageForItsParametersOnFirstEntryAndTrackACampaignsInstallOnce()
        {
            List<string> log = Boot();
            // Pixel sends are written to the log only while the TRACKING category is on.
            Global.SetLogCategoryEnabled(LogCat.TRACKING, true);
            State.Get<UserConfigManager>().Config.TrackedEvents.Clear();  // a new player
            var pixels = State.Get<Pixels>();
            // Adding the pixels node asks the page to call back into it with its query string.
            ControlNode.GetRoot().AddChild(pixels);
            Assert.Contains("SendMessage('Pixels', 'SetParameters', document.location.search)", Application.evaluatedScript);

            // The percent escape in the value is decoded: the logged pixel carries "spring promo".
            pixels.SetParameters("?sb_src=spring%20promo&debug");
            pixels.TrackEventOnce("Install");  // already sent for this player
            Assert.Single(log, l => l.Contains("sending pixel Install: ") && l.Contains("&l=1&sb_src=spring promo\n"));
            // The event is remembered in the user config as "Pixels-Install", which is what
            // TrackEventOnce checks for.
            Assert.Contains("Pixels-Install", State.Get<UserConfigManager>().Config.TrackedEvents);
            pixels.TrackEvent("Install");  // TrackEvent sends each time
            Assert.Equal(2, log.Count(l => l.Contains("sending pixel Install: ")));
        }

        [Fact]
        public void J41_TheMainMenusAvatarButtonOpensTheAvatarWhoseChosenDressAndHelmetTheProfileKeeps()
        {
            Boot();
            string assets = Application.dataPath;
            // A fresh temporary folder for each run, so nothing persisted by earlier runs is read.
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "avatar-" + Path.GetRandomFileName());
            // Without the user config the boot starts as for a new player.
            File.Delete(Path.Combine(assets, "userconfig"));
            Directory.SetCurrentDirectory(Path.GetDirectoryName(assets));  // the boot reads package.xml from the project folder
            var output = new StringWriter();
            // the Player's input: Avatar, the next dress, the next feature (Helmet), the next helmet, Back
            Player.Program.Run("RootNode", 36, Player.InputScript.Parse(File.ReadAllLines(Path.Combine(Path.GetDirectoryName(assets), "Player/examples/avatar.txt"))), output);
            try
            {
                // each feature's variation as the screen showed it when opened and after the next arrow
                var shown = System.Text.RegularExpressions.Regex.Matches(output.ToString(), "Label \\(x:300, y:180, w:200, h:40\\) \"(\\d)/(\\d)\"")
                    .Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value + "/" + m.Groups[2].Value).ToList();
                Assert.Equal(4, shown.Count);
                Assert.Contains("Button (x:520, y:120, w:60, h:40) \">\"", output.ToString());  // the next arrow's caption from the strings
                // The screen numbers from 1 and the profile from 0: a shown "3/3" gives dress 2,
                // whose next is (2 + 1) % 3 = 0, shown as "1/3" and kept as "0".
                int dress = int.Parse(shown[0].Substring(0, 1)) - 1, helmet = int.Parse(shown[2].Substring(0, 1)) - 1;
                Assert.Equal((dress + 1) % 3 + 1 + "/3", shown[1]);                                     // the next of three dresses
                Assert.False(State.Get<StateGameAvatar>().IsActive());                                 // Back closed it
                var settings = State.Get<ProfileManager>().CurrentProfile.Settings;
                Assert.Equal(((dress + 1) % 3).ToString(), settings["Dress"]);                         // kept in the profile
                // Helmets have two variations, so the next one wraps with % 2.
                Assert.Equal(((helmet + 1) % 2).ToString(), settings["Helmet"]);
                string colour;
                Assert.True(settings.TryGetValue("DressColor1", out colour));                          // the dress's colours
            }
            finally
            {
                // The run saves these files into the assets folder; deleting them lets later boots
                // start without a profile.
                foreach (string saved in new[] { "userconfig", "Profiles.xml", "OfflineProfiles.xml" })
                    File.Delete(Path.Combine(assets, saved));
            }
        }

        [Fact]
        public void J41_TheAvatarChosenInTheAvatarScreenShowsOnTheRacesSkier()
        {
            // Plays the avatar input script for 60 frames, then reads the race's player skier.
            RacePlay.BootAndPlay("avatar-race.txt", 60, frame => { });
            var settings = State.Get<ProfileManager>().CurrentProfile.Settings;
            Transform shown = ((Skiing.SkierBase)State.Get<ModeGameRace>().RaceWorld.GetPlayerSkier()).Setup.MeshesRoot;  // the avatar's model
            // The dress texture sits on the renderer's fourth material.
            Material dress = shown.Find("Dress").GetComponent<Renderer>().sharedMaterials[3];
            Assert.Equal("Dress" + settings["Dress"], dress.mainTexture.name);                                // the chosen dress
            Assert.Equal(Magic.Game.Common.Profile.XmlProfile.ColorFromString(settings["DressColor1"]), dress.color);  // its colour
            Assert.Equal("Helmet" + settings["Helmet"], shown.Find("Helmet").GetComponent<Renderer>().sharedMaterial.mainTexture.name);
            var number = shown.Find("Number").GetComponent<SkierStartingNumber>();
            // The profile's starting number is clamped to 1 to 99 before it is shown.
            Assert.Equal(Mathf.Clamp(int.Parse(settings["StartingNumber"]), 1, 99), number.Number);  // the avatar's starting number
            Assert.False(number.IsDirty);  // drawn into the number's texture
        }

        [Fact]
        public void J32_J6_ADressChosenAfterATrainingRaceIsWrittenToProfilesXml()
        {
            string raced = null, chosen = null, saved = null;
            RacePlay.BootAndPlay("avatar-race.txt", 475, frame =>
            {
                // Frame 100 falls after the training race and before the new dress is chosen.
                if (frame == 100) raced = State.Get<ProfileManager>().CurrentProfile.Settings["Dress"];
                if (frame == 475)
                {
                    chosen = State.Get<ProfileManager>().CurrentProfile.Settings["Dress"];
                    // The file is read inside the run, at its last frame, before the run ends.
                    saved = File.ReadAllText(Path.Combine(RacePlay.Assets, "Profiles.xml"));
                }
            });
            Assert.NotEqual(raced, chosen);                   // the next dress, chosen after the race
            // The saved profile holds the choice as "Dress:" plus its index and a comma.
            Assert.Contains("Dress:" + chosen + ",", saved);  // the next start reads it
        }

        [Fact]
        public void J42_J43_TheRaceFromTheMenuLaysItsSkiTracksAndShadowBlobDecalsAndTheSkiSoundFollowsTheDistance()
        {
            var log = new List<string>();
            Action<LogType, string> logged = (type, text) => log.Add(text);
            EngineLoop.LogWritten += logged;
            // LogWritten is static, so the handler is removed in finally to keep it out of later
            // tests even when the play throws.
            try { RacePlay.BootAndPlay("scene-race.txt", 260, frame => { }); }
            finally { EngineLoop.LogWritten -= logged; }

            // Single fails when no decal mesh, or more than one, has that name.
            Func<string, Mesh> decals = name => ((DecalMesh[])UnityEngine.Object.FindObjectsOfType(typeof(DecalMesh)))
                .Single(d => d.name == name).GetComponent<MeshFilter>().mesh;
            Assert.True(decals("SkierTracks (DecalMesh)").vertices.Length > 0);  // the skis' stripes in view of the race camera
            Assert.Equal(4, decals("ShadowBlobs (DecalMesh)").vertices.Length);  // the blob on the ground under the skier
            float ski = ((ScriptSoundGroup[])UnityEngine.Object.FindObjectsOfType(typeof(ScriptSoundGroup)))
                .Where(g => g.name == "Ski").Min(g => g.Volume);
            Assert.InRange(ski, 0.01f, 0.99f);  // the race skier's ski sound: its distance run over 30 m
            Assert.Contains(log, l => l.StartsWith("AudioSource Ski: plays at volume"));  // its group, collected as the level loaded

            var skier = (Skiing.SkierBase)State.Get<ModeGameRace>().RaceWorld.GetPlayerSkier();
            LevelOfDetail lod = skier.Setup.MeshesRoot.GetComponent<LevelOfDetail>();
            bool[] levels = lod.LodRoot.Select(l => l.GetComponent<Renderer>().enabled).ToArray();
            // The first level off and at most one level shown.
            Assert.True(!levels[0] && levels.Count(shown => shown) <= 1);  // the skier's LOD shows one level at most; quality LOW drops the top one
            Assert.Equal(0.002f, RenderSettings.fogDensity);  // the race's weather SUN switched the track: fog, sky dome, track material
            Assert.Equal("Skybox/Sun", GameObject.Find("Sky").GetComponent<Renderer>().sharedMaterial.shader.name);
            Assert.Equal("Track/SunNormal", GameObject.Find("TrackGeo").GetComponentInChildren<Renderer>().sharedMaterial.shader.name);
            ParticleEmitter snow = skier.Setup.SkierSnowParticles[0];
            Assert.True(snow.particleCount > 0);  // the skis throw snow
            Assert.Equal(0.6f, skier.Setup.GetComponent<FeatureMapModulator>().Intensity, 2);  // the feature map's grey under the skier
            Assert.Equal(0.7f, snow.GetComponent<ParticleAnimator>().colorAnimation[0].r, 2);  // shades his snow
            var fall = (ParticleWrapper)UnityEngine.Object.FindObjectsOfType(typeof(ParticleWrapper))[0];
            Assert.Equal(new Vector3(0f, 0f, 20f), fall.transform.localPosition);  // the falling snow leads the camera
            var blur = (RadialBlur)UnityEngine.Object.FindObjectsOfType(typeof(RadialBlur))[0];
            Assert.Same(blur.RenderTarget, Graphics.ScreenSource);  // the image effect chain: radial blur, blitted to the screen
            Assert.NotNull(blur.RenderTarget.BlitSource);
        }

        [Fact]
        public void J43_SoundOffInTheOptionsSilencesTheRacesSkiSound()
        {
            RacePlay.BootAndPlay("race-sound-off.txt", 110, frame => { });
            ScriptSoundGroup[] ski = ((ScriptSoundGroup[])UnityEngine.Object.FindObjectsOfType(typeof(ScriptSoundGroup))).Where(g => g.name == "Ski").ToArray();
            // Volume is the sound's own level from the skier's distance; AudioSource.volume is
            // what actually plays after its group's setting.
            float relative = ski.Max(g => g.Volume), volume = ski.Max(g => g.AudioSource.volume);
            // The cleanup comes before the asserts, so it runs even when one of them fails.
            RacePlay.Quit();  // the user config with Sound off is not kept for the next test's boot
            PlayerPrefs.DeleteKey(UserConfigManager.StorageKey);
            Assert.True(relative > 0f);   // the skier runs: his distance gives the ski sound its volume
            Assert.Equal(0f, volume);     // the group that Sound switches off silences it
        }

        [Fact]
        public void J44_FpsDisplayCountsFramesWhenShowStatsIsOnInTheConfig()
        {
            var output = new StringWriter();
            // Zero frames: the scene is loaded and the "HUDFPS" argument is given, but nothing has
            // updated yet.
            Player.Program.Run("RootNode", 0, new Player.InputScript(), output, new[] { "HUDFPS" });  // the scene, before its first frame
            Assert.True(Global.IsRuntimeFlagEnabled(FeatureFlags.ShowStats));
            var hud = (HUDFPS)UnityEngine.Object.FindObjectsOfType(typeof(HUDFPS))[0];
            hud.UpdateInterval = 0.01f;  // as set on the scene's object
            string text = "";
            // Frames run until the display first writes its text, with a cap of 100000 so the loop
            // always ends.
            for (int i = 0; i < 100000 && text == ""; i++)
            {
                EngineLoop.RunFrame();
                text = hud.guiText.text;
            }
            // Three lines, each a number with two decimals: current, best and worst frame rate.
            Assert.Matches(@"^\d+\.\d\d FPS\n\d+\.\d\d Best\n\d+\.\d\d Worst\n$", text);
            Assert.Contains(EngineLoop.Gui, d => d.Kind == "GUIText" && d.Text == text);

            // A display made while ShowStats is off disables itself and its text on its first
            // frame.
            Global.SetRuntimeFlag(FeatureFlags.ShowStats, false);
            var off = new GameObject("HUD").AddComponent<HUDFPS>();
            EngineLoop.RunFrame();
            Assert.False(off.enabled);
            Assert.False(off.guiText.enabled);
        }
    }
}
