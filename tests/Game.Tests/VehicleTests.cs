/*
 * Exercises the vehicle drivetrain, first through isolated parts and then through whole simulated
 * drives. The first test checks the brake torque split and gearbox ratio lookup on bare objects.
 * CarOnGround builds a world with a flat slab and a five-gear car on it. Drive advances that world
 * and then updates the car once per step, optionally logging each gear change. The remaining tests
 * script inputs between Drive calls and assert on speed, gear, contact, drag and body lean.
 */
using System;
using System.Collections.Generic;
using Achievements;
using Http;
using VehiclePhysics;
using Xunit;

namespace Game.Tests
{
    /// <summary>J16: the drivetrain of a vehicle (engine, gearbox, differential, tyres, brakes).</summary>
    public class VehicleTests
    {
        [Fact]
        public void BrakeSplitsTorqueByBiasAndGearboxAnswersByGear()
        {
            var front = new Brake();
            // Only the rear brake sets IsFront to false; the front one keeps the default.
            var rear = new Brake { IsFront = false };
            var settings = new BrakeSettings { FrontBias = 0.75f, MaxTorque = 1000f };
            // An unattached brake gives no torque even at full input.
            Assert.Equal(0f, front.ComputeTorque(1f, 0f));
            front.Attach(settings);
            rear.Attach(settings);
            // With the same input, front and rear get 750 and 250, a 3:1 split matching the 0.75
            // front bias.
            Assert.Equal(750f, front.ComputeTorque(0.5f, 0f));
            Assert.Equal(250f, rear.ComputeTorque(0.5f, 0f));
            // Detaching takes the settings away again, so torque drops back to zero.
            front.Detach();
            Assert.Equal(0f, front.ComputeTorque(1f, 0f));

            var gearbox = new Transmission();
            gearbox.GearRatios.AddRange(new[] { 3.5f, 2.1f });
            Assert.Equal(2, gearbox.GetGearCount());
            // Gears are numbered from 1, so gear 2 returns the second ratio, 2.1.
            Assert.Equal(2.1f, gearbox.GetGearRatio(2));
            Assert.Equal(0f, gearbox.GetGearRatio(0));
            Assert.Equal(gearbox.ReverseOffset, gearbox.GetGearRatio(-1));
        }
    
        // a rear-wheel-drive car with five gears on a flat frozen ground slab, placed as the game places it
        private static VehicleController CarOnGround(out PhysicsWorld world, float height = 0f)
        {
            // Drive counts 60 steps per simulated second, so this rate must stay in step with it.
            world = new PhysicsWorld(60f);
            world.IsReady();
            BodyBase ground = world.CreateObject(world.Shapes.GetBoxShape(new Vec3(2000f, 1f, 2000f)), true, false);
            // The slab is 1 unit thick and centred at -0.5, which puts its top surface at height
            // 0.
            ground.interpolator.SetPosition(new Vec3(0f, -0.5f, 0f));
            ground.RestoreState();
            world.AddObject(ground);
            var specs = new VehicleSpecs { DriveMode = Transmission.ShiftState.Engaging, BodySize = new Vec3(1.9f, 1.32f, 4.8f) };
            // RPM and torque points pair up by index, for example 3000 rpm with a peak of 350.
            specs.Powertrain.RpmPoints.AddRange(new[] { 1000f, 3000f, 5000f, 6000f });
            specs.Powertrain.TorquePoints.AddRange(new[] { 200f, 350f, 300f, 200f });
            // The test with full throttle expects exactly these five gears, in order.
            specs.Driveline.GearRatios.AddRange(new[] { 0.28f, 0.45f, 0.65f, 0.85f, 1.05f });
            var car = new VehicleController(world) { Specs = specs };
            Assert.True(car.Position());
            car.PlaceOnGround(Vec3.Zero, new Matrix3x3(1, 0, 0, 0, 1, 0, 0, 0, 1), new Vec3(0f, height, 0f));
            return car;
        }

        private static void Drive(PhysicsWorld world, VehicleController car, float seconds, List<int> gears = null)
        {
            // For example, 20 seconds gives 1200 iterations.
            for (int i = 0; i < seconds * 60f; i++)
            {
                world.Step();
                car.Update(world.GetUnitScale());
                // Only changes are appended, so the list holds each distinct gear in the order it
                // was reached.
                if (gears != null && (gears.Count == 0 || gears[gears.Count - 1] != car.GearIndex)) gears.Add(car.GearIndex);
            }
        }

        [Fact]
        public void VehicleAcceleratesThroughItsGearsAndBrakes()
        {
            PhysicsWorld world;
            VehicleController car = CarOnGround(out world);
            // Each drive test clears the lock, which otherwise holds the car in neutral, as the
            // last test shows.
            car.LockRequested = false;
            car.ThrottleInput = 1f;
            var gears = new List<int>();
            Drive(world, car, 20f, gears);
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, gears);
            Assert.InRange(car.SpeedKmh, 120f, 250f);
            Assert.All(car.WheelSimulators, w => Assert.True(w.InContact));

            car.ThrottleInput = 0f;
            car.BrakeInput = 1f;
            Drive(world, car, 3f);
            // The small band allows for a little residual motion after the stop.
            Assert.InRange(car.SpeedKmh, -5f, 5f);
        }

        [Fact]
        public void AirDragSlowsTheCarAndAntiRollBarsKeepItLevelInATurn()
        {
            PhysicsWorld world;
            VehicleController car = CarOnGround(out world, 100f);
            car.Body.SetVelocity(new Vec3(0f, 0f, 40f));
            car.LockRequested = false;
            Drive(world, car, 1f); // in the air: the drag alone, about 0.7 m/s at 40 m/s
            // Only Z is checked, because gravity acts on the vertical axis.
            Assert.InRange(car.Body.GetVelocity().Z, 39f, 39.6f);

            // the same turn with and without anti-roll bars: the bars lean the body less
            var lean = new List<float>();
            foreach (float stiffness in new[] { 0f, 50000f })
            {
                // A fresh world and car for each stiffness keeps the two runs independent.
                car = CarOnGround(out world);
                car.Specs.AntiRollFront = car.Specs.AntiRollRear = stiffness;
                car.LockRequested = false;
                car.ThrottleInput = 1f;
                Drive(world, car, 6f);
                car.ThrottleInput = 0.3f;
                car.SteerInput = 1f;
                Drive(world, car, 1f);
                // Lean is measured as the gap between the suspension lengths of wheel controllers
                // 2 and 3.
                lean.Add(Math.Abs(car.WheelControllers[2].GetLength() - car.WheelControllers[3].GetLength()));
            }
            // The bars must cut that lean by more than a fifth.
            Assert.True(lean[1] < lean[0] * 0.8f, "lean " + lean[1] + " with the bars, " + lean[0] + " without");
        }

        [Fact]
        public void BrakeHeldAtAStandstillReversesAndALockedVehicleStaysInNeutral()
        {
            PhysicsWorld world;
            VehicleController car = CarOnGround(out world);
            car.LockRequested = false;
            car.BrakeInput = 1f;
            Drive(world, car, 3f);
            // Holding the brake from a standstill selects gear -1 and backs the car up.
            Assert.Equal(-1, car.GearIndex);
            Assert.True(car.SpeedKmh < -5f, "backing up at " + car.SpeedKmh);

            car.BrakeInput = 0f;
            car.LockRequested = true;
            car.ThrottleInput = 1f;
            Drive(world, car, 1f);
            Assert.Equal(0, car.GearIndex);
        }
    }
}
