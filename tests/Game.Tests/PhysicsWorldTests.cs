/*
 * Tests of the game's physics world: bodies fall and settle, probes gather contacts, ray casts
 * honour masks and filters, static bodies stay out of the simulation, the shape factory caches
 * shapes, and scene objects put bodies back at their description. The helpers give the world tests
 * one setup: a pose is written to a body's interpolator, moved onto the body with RestoreState
 * before AddObject, and read back after StoreState. A probe is a frozen static box whose contacts
 * are checked after OnObjectAdded. The last class runs a scripted race against a local game server
 * and then inspects the race's PhysicsWorld.
 */
using System;
using System.IO;
using System.Linq;
using Achievements;
using Http;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>J15: the game's physics world (PhysicsWorld, PhysicsBody, the shapes of ShapeFactory) steps,
    /// collides and reports contacts, and its ray casts follow the game's masks and filters.</summary>
    public class PhysicsWorldTests
    {
        private static PhysicsWorld NewWorld()
        {
            PhysicsWorld world = new PhysicsWorld(60f);
            world.IsReady();
            return world;
        }

        // a body as the game places one: the pose goes through its interpolator
        private static BodyBase Place(PhysicsWorld world, Shape shape, Vec3 position, bool frozen, bool isStatic = false)
        {
            BodyBase body = world.CreateObject(shape, frozen, isStatic);
            body.interpolator.SetPosition(position);
            body.RestoreState();
            world.AddObject(body);
            return body;
        }

        private static Vec3 PositionOf(BodyBase body)
        {
            body.StoreState();
            return body.interpolator.GetPosition();
        }

        private static BodyBase Ground(PhysicsWorld world)
        {
            // a frozen 20 x 1 x 20 slab whose top is at y = 0.5
            return Place(world, world.Shapes.GetBoxShape(new Vec3(20f, 1f, 20f)), new Vec3(0f, 0f, 0f), true);
        }

        [Fact]
        public void BallFallsOntoTheGroundAndAProbeReportsTheContact()
        {
            PhysicsWorld world = NewWorld();
            Ground(world);
            // A ball of radius 0.5 at rest on the slab has its centre at 0.5 + 0.5 = 1.0; the
            // range allows a little sinking or bounce.
            BodyBase ball = Place(world, world.Shapes.GetSphereShape(0.5f), new Vec3(0f, 3f, 0f), false);

            for (int i = 0; i < 180; i++)
            {
                world.Step();
            }
            Vec3 rest = PositionOf(ball);
            Assert.InRange(rest.Y, 0.85f, 1.02f);
            Assert.InRange(ball.GetVelocity().Magnitude(), 0f, 0.2f);
            Assert.Equal(180, world.StepCount);

            // a static probe touching the ball's side, as the race's obstacle check makes one
            BodyBase probe = world.CreateObject(world.Shapes.GetBoxShape(new Vec3(1f, 1f, 1f)), true, true);
            // The 1 x 1 x 1 box centred 0.9 to the side has its near face 0.4 from the ball's
            // centre, inside the radius of 0.5, so they overlap by 0.1, and the reported Time is
            // expected near that 0.1.
            probe.interpolator.SetPosition(new Vec3(rest.X + 0.9f, rest.Y, rest.Z));
            probe.RestoreState();
            world.AddObject(probe);
            world.OnObjectAdded(probe);

            Assert.True(probe.HasContacts);
            Contact contact = Assert.Single(probe.Contacts);
            Assert.Same(ball, contact.Body);
            Assert.True(contact.Normal.X > 0.9f, "the normal points from the ball to the probe: " + contact.Normal);
            Assert.InRange(contact.Time, 0.05f, 0.15f);
        }

        [Fact]
        public void ProbeAwayFromBodiesOrOnlyOnFrozenOnesHasNoContacts()
        {
            PhysicsWorld world = NewWorld();
            Ground(world);
            // The ball sits at x = 0, far from the probe at x = 5, so the only body the probe
            // overlaps is the frozen ground.
            Place(world, world.Shapes.GetSphereShape(0.5f), new Vec3(0f, 1f, 0f), false);
            BodyBase probe = world.CreateObject(world.Shapes.GetBoxShape(new Vec3(1f, 1f, 1f)), true, true);
            // inside the frozen ground only: frozen bodies are not reported
            probe.interpolator.SetPosition(new Vec3(5f, 0f, 5f));
            probe.RestoreState();
            world.AddObject(probe);
            // A stale contact is seeded so the test also shows OnObjectAdded clears earlier
            // results instead of only adding to them.
            probe.Contacts.Add(default(Contact));
            probe.HasContacts = true;

            world.OnObjectAdded(probe);

            Assert.False(probe.HasContacts);
            Assert.Empty(probe.Contacts);
        }

        [Fact]
        public void RaycastHitsTheNearestSurfaceAndMissesBesideIt()
        {
            PhysicsWorld world = NewWorld();
            BodyBase ground = Ground(world);

            PhysicsHitInfo hit;
            // The segment runs from y = 5 to y = -5 and meets the top face at 0.5, so the fraction
            // is (5 - 0.5) / 10 = 0.45.
            Assert.True(world.Raycast(out hit, new Vec3(2f, 5f, 2f), new Vec3(2f, -5f, 2f)));
            Assert.Same(ground, hit.Body);
            Assert.InRange(hit.Point.Y, 0.49f, 0.51f);
            Assert.InRange(hit.Fraction, 0.449f, 0.451f);
            Assert.InRange(hit.Normal.Y, 0.99f, 1.01f);

            // x = 12 is beyond the slab's edge at 10, and the second segment stops at y = 1, above
            // the face, so neither hits.
            Assert.False(world.Raycast(out hit, new Vec3(12f, 5f, 0f), new Vec3(12f, -5f, 0f)));
            Assert.False(world.Raycast(out hit, new Vec3(0f, 5f, 0f), new Vec3(0f, 1f, 0f)), "the segment ends above the ground");
        }

        [Fact]
        public void RaycastSkipsBodiesExcludedByTheMaskOrTheFilter()
        {
            PhysicsWorld world = NewWorld();
            BodyBase ground = Ground(world);
            // The obstacle's top at y = 2.5 is nearer the ray's start than the ground's at 0.5, so
            // it is the first hit unless it is skipped.
            BodyBase obstacle = Place(world, world.Shapes.GetBoxShape(new Vec3(1f, 1f, 1f)), new Vec3(0f, 2f, 0f), true);
            obstacle.ExcludeMask = 15L;

            PhysicsHitInfo hit;
            // 4294967280 is uint.MaxValue with its four low bits cleared, the same bits as the
            // obstacle's ExcludeMask of 15; the all-ones mask hits the obstacle, the cleared mask
            // passes through it to the ground.
            Assert.True(world.Raycast(out hit, new Vec3(0f, 5f, 0f), new Vec3(0f, -5f, 0f), uint.MaxValue));
            Assert.Same(obstacle, hit.Body);
            Assert.InRange(hit.Point.Y, 2.49f, 2.51f);

            // the skier's ground rays leave out the obstacles' bits
            Assert.True(world.Raycast(out hit, new Vec3(0f, 5f, 0f), new Vec3(0f, -5f, 0f), 4294967280u));
            Assert.Same(ground, hit.Body);

            // The filter is given a body, point and distance: rejecting the nearer obstacle lets
            // the ray go on to the ground, and rejecting everything gives no hit.
            PhysicsManager.CollisionFilter onlyGround = (body, point, distance) => body == ground;
            Assert.True(world.Raycast(out hit, new Vec3(0f, 5f, 0f), new Vec3(0f, -5f, 0f), uint.MaxValue, onlyGround));
            Assert.Same(ground, hit.Body);

            PhysicsManager.CollisionFilter none = (body, point, distance) => false;
            Assert.False(world.Raycast(out hit, new Vec3(0f, 5f, 0f), new Vec3(0f, -5f, 0f), uint.MaxValue, none));
        }

        [Fact]
        public void StaticBodiesStayOutOfTheSimulationWhileDynamicOnesFall()
        {
            PhysicsWorld world = NewWorld();
            BodyBase ground = Ground(world);
            BodyBase fixedBox = Place(world, world.Shapes.GetBoxShape(new Vec3(1f, 1f, 1f)), new Vec3(4f, 3f, 0f), true, true);
            BodyBase falling = Place(world, world.Shapes.GetBoxShape(new Vec3(1f, 1f, 1f)), new Vec3(-4f, 3f, 0f), false);

            for (int i = 0; i < 10; i++)
            {
                world.Step();
            }

            // After 10 steps the dynamic box has dropped below 2.95 with vertical velocity under
            // -1, while the static box has none.
            Assert.True(PositionOf(falling).Y < 2.95f);
            Assert.True(falling.GetVelocity().Y < -1f);
            Assert.Equal(0f, fixedBox.GetVelocity().Y);
            // a static body is not in the simulated world: rays pass it and reach the ground
            PhysicsHitInfo hit;
            // The ray at x = 4 passes through the static box and reaches the ground; once the
            // ground is removed nothing is hit, so the static box is not hit either.
            Assert.True(world.Raycast(out hit, new Vec3(4f, 6f, 0f), new Vec3(4f, -2f, 0f)));
            Assert.Same(ground, hit.Body);

            world.RemoveObject(ground);
            Assert.False(world.Raycast(out hit, new Vec3(4f, 6f, 0f), new Vec3(4f, -2f, 0f)));
        }

        [Fact]
        public void ShapeFactoryCachesByRoundedSizeAndABallRestsOnAMeshGround()
        {
            PhysicsWorld world = NewWorld();
            // 0.5 and 0.5000001 give the same cached sphere, so sizes are matched after rounding,
            // while 0.6 gets its own shape.
            Assert.Same(world.Shapes.GetSphereShape(0.5f), world.Shapes.GetSphereShape(0.5000001f));
            Assert.NotSame(world.Shapes.GetSphereShape(0.5f), world.Shapes.GetSphereShape(0.6f));
            Assert.Same(world.Shapes.GetCapsuleShape(1f, 0.25f), world.Shapes.GetCapsuleShape(1f, 0.25f));

            // a 20 x 20 quad at y = 0 as a triangle mesh grid
            Mesh mesh = new Mesh();
            mesh.vertices = new[] { new Vector3(-10f, 0f, -10f), new Vector3(10f, 0f, -10f), new Vector3(10f, 0f, 10f), new Vector3(-10f, 0f, 10f) };
            // Two triangles, 0-2-1 and 0-3-2, cover the quad; with a null second argument the
            // factory returns a triangle mesh grid shape, which the cast requires.
            mesh.triangles = new[] { 0, 2, 1, 0, 3, 2 };
            TriangleMeshGridShape groundShape = (TriangleMeshGridShape)world.Shapes.GetConvexMeshShape(mesh, null);
            BodyBase ground = Place(world, groundShape, new Vec3(0f, 0f, 0f), true);

            PhysicsHitInfo hit;
            Assert.True(world.Raycast(out hit, new Vec3(3f, 2f, -4f), new Vec3(3f, -2f, -4f)));
            Assert.Same(ground, hit.Body);
            Assert.InRange(hit.Point.Y, -0.01f, 0.01f);
            Assert.InRange(hit.Normal.Y, 0.99f, 1.01f);

            // Dropped from y = 2 onto the mesh at y = 0, a ball of radius 0.5 should rest near y =
            // 0.5 without drifting sideways from x = 3.
            BodyBase ball = Place(world, world.Shapes.GetSphereShape(0.5f), new Vec3(3f, 2f, -4f), false);
            for (int i = 0; i < 180; i++)
            {
                world.Step();
            }
            Assert.InRange(PositionOf(ball).Y, 0.38f, 0.52f);
            Assert.InRange(PositionOf(ball).X, 2.95f, 3.05f);
        }
    

        [Fact]
        public void SceneObjectPutsItsBodyBackAtItsPlaceAndNeedsARigidbody()
        {
            var errors = new System.Collections.Generic.List<string>();
            // Only error entries are collected; the handler is detached in finally so it does not
            // outlive this test.
            Action<LogType, string> log = (kind, text) => { if (kind == LogType.Error) errors.Add(text); };
            EngineLoop.LogWritten += log;
            try
            {
                new GameObject("bare").AddComponent<PhysicsSceneObject>();
            }
            finally
            {
                EngineLoop.LogWritten -= log;
            }
            Assert.Contains(errors, e => e.Contains("PhysicsSceneObject on bare needs a Rigidbody component."));

            PhysicsWorld world = NewWorld();
            var flag = new GameObject("flag");
            flag.AddComponent<Rigidbody>();
            flag.AddComponent<BoxCollider>();
            var scene = flag.AddComponent<PhysicsSceneObject>();
            scene.PhysicsObjectInfo = new BodyDescription { Position = new Vec3(1f, 2f, 3f), Rotation = new Quat(0f, 0f, 0f, 1f), CenterOffset = new Vec3(0f, 0.5f, 0f) };
            // The body starts at y = 9 and falls for 10 steps, so matching the description
            // afterwards shows SyncAllBodies moved it back and zeroed its velocity.
            BodyBase body = Place(world, world.Shapes.GetBoxShape(new Vec3(1f, 1f, 1f)), new Vec3(0f, 9f, 0f), false);
            scene.SetBody(body);
            for (int i = 0; i < 10; i++) world.Step();
            PhysicsSceneObject.SyncAllBodies();
            Assert.Equal(new Vec3(1f, 2f, 3f).ToString(), PositionOf(body).ToString());
            Assert.Equal(0f, body.GetVelocity().Magnitude());
            // LateUpdate places the transform at the body position less the centre offset: (1, 2 -
            // 0.5, 3).
            scene.LateUpdate();
            Assert.Equal(new Vector3(1f, 1.5f, 3f), flag.transform.position);
        }
    }
    /// <summary>J15 from the Player's start: the race of Player/examples/physics-race.txt runs in the race world that
    /// the race mode builds (RacePhysicsManager's PhysicsWorld); mid-run its ray cast under the skier hits the slope.</summary>
    [Collection("EngineLoop")]
    public class RaceWorldContactTests
    {
        /// <summary>
        /// The class is in the EngineLoop collection, so xUnit does not run it alongside other
        /// tests of that collection; the race changes global state such as Application paths, the
        /// current directory and an environment variable.
        /// </summary>
        [Fact]
        public void J15_TheRaceFromTheMenuStepsItsPhysicsWorldWhoseRayUnderTheSkierHitsTheSlope()
        {
            string root = ToolsTests.FindRoot();
            Application.dataPath = Path.Combine(root, "Assets");
            Application.platform = RuntimePlatform.LinuxPlayer;
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "physics-" + Path.GetRandomFileName());
            File.Delete(Path.Combine(Application.dataPath, "userconfig")); // a first start, as race.txt expects
            Directory.SetCurrentDirectory(root);
            using (var host = new GameServer.GameServerHost(new GameServer.GhostServer(), 0))
            {
                Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:" + host.Port);  // the boot's country check is answered
                try
                {
                    var script = Player.InputScript.Parse(File.ReadAllLines(Path.Combine(root, "Player/examples/physics-race.txt")));
                    Player.Program.Run("RootNode", 200, script, new StringWriter());  // mid-run: the skier is on the slope
                }
                finally
                {
                    // The variable is cleared in finally so later code does not reach for the
                    // local server after the host is disposed.
                    Environment.SetEnvironmentVariable("GAME_SERVER", null);
                }
            }
            File.Delete(Path.Combine(Application.dataPath, "userconfig"));

            ModeGameRace race = State.Get<ModeGameRace>();
            PhysicsWorld world = Assert.IsType<PhysicsWorld>(race.RaceWorld.GetClock());
            Assert.True(world.StepCount > 50, "the race world steps: " + world.StepCount);
            // the skier's own body (SkierController) probes the snow through the race world's ray casts: under the skier's
            // model the ray from above hits the slope's collision mesh, which the track builder added to the world
            Skiing.SkierBase skier = race.RaceWorld.GetPlayerSkier();
            Vector3 at = skier.CamTarget.position;
            Assert.True(at.z > 5f, "the skier has left the start: " + at);
            PhysicsHitInfo hit;
            // A segment from 3 above to 3 below the skier's camera target must hit within 1.5 of
            // that height, under the skier.
            Assert.True(world.Raycast(out hit, new Vec3(at.x, at.y + 3f, at.z), new Vec3(at.x, at.y - 3f, at.z)));
            Assert.InRange(hit.Point.Y, at.y - 1.5f, at.y + 1.5f);
            Assert.NotNull(hit.Body);

            // a probe there (as SkierRun's obstacle check places one) reports contacts only with moving bodies: the race
            // world's bodies are the frozen track, fence and flags (the skier's own body is not one of them), so it has none
            BodyBase probe = world.CreateObject(world.Shapes.GetBoxShape(new Vec3(0.8f, 0.2f, 2.4f)), true, true);
            probe.interpolator.SetPosition(new Vec3(at.x, at.y, at.z));
            probe.RestoreState();
            world.AddObject(probe);
            world.OnObjectAdded(probe);
            Assert.False(probe.HasContacts);
        }
    }
}
