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
            var rear = new Brake { IsFront = false };
            var settings = new BrakeSettings { FrontBias = 0.75f, MaxTorque = 1000f };
            Assert.Equal(0f, front.ComputeTorque(1f, 0f));
            front.Attach(settings);
            rear.Attach(settings);
            Assert.Equal(750f, front.ComputeTorque(0.5f, 0f));
            Assert.Equal(250f, rear.ComputeTorque(0.5f, 0f));
            front.Detach();
            Assert.Equal(0f, front.ComputeTorque(1f, 0f));

            var gearbox = new Transmission();
            gearbox.GearRatios.AddRange(new[] { 3.5f, 2.1f });
            Assert.Equal(2, gearbox.GetGearCount());
            Assert.Equal(2.1f, gearbox.GetGearRatio(2));
            Assert.Equal(0f, gearbox.GetGearRatio(0));
            Assert.Equal(gearbox.ReverseOffset, gearbox.GetGearRatio(-1));
        }
    
        [Fact]
        public void DrivetrainAcceleratesThroughItsGearsAndBrakes()
        {
            var specs = new VehicleSpecs { BodySize = new Vec3(1.9f, 1.32f, 4.8f) };
            specs.Powertrain.RpmPoints.AddRange(new[] { 1000f, 3000f, 5000f, 6000f });
            specs.Powertrain.TorquePoints.AddRange(new[] { 200f, 350f, 300f, 200f });
            specs.Driveline.GearRatios.AddRange(new[] { 0.28f, 0.45f, 0.65f, 0.85f, 1.05f });
            var world = new PhysicsWorld(60f);
            world.IsReady();
            var car = new VehicleController(world) { Specs = specs };
            Assert.True(car.Position());
            var engine = new Engine();
            var gearbox = new Gearbox { AutoShift = true };
            var axle = new Differential();
            var left = new TyreModel();
            var right = new TyreModel();
            var brake = new Brake();
            Assert.True(engine.Attach(car) && gearbox.Attach(car) && axle.Attach(car));
            engine.ConnectOutput(0, gearbox);
            gearbox.ConnectOutput(0, axle);
            axle.ConnectOutputs(left, right);
            left.Attach(axle, specs.Chassis);
            right.Attach(axle, specs.Chassis);
            brake.Attach(specs.AxleSettings);

            var gears = new List<int>();
            float top = 0f;
            engine.Throttle = 1f;
            for (int i = 0; i < 60 * 16; i++)
            {
                bool braking = i >= 60 * 12;
                if (braking) engine.Throttle = 0f;
                foreach (TyreModel tyre in new[] { left, right })
                    tyre.Torque = 0f;
                engine.Update(1f / 60f);
                foreach (TyreModel tyre in new[] { left, right })
                {
                    if (braking) tyre.Torque -= brake.ComputeTorque(1f, 1f / 60f) * Math.Sign(tyre.WheelAngularVelocity);
                    tyre.Integrate(1f / 60f);
                }
                engine.ComputeOutput(1f / 60f);
                if (gears.Count == 0 || gears[gears.Count - 1] != gearbox.GearIndex) gears.Add(gearbox.GearIndex);
                top = Math.Max(top, left.WheelAngularVelocity);
            }
            // up through every gear under throttle, then down to first as the brakes stop the wheels
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, gears.GetRange(0, 5));
            Assert.Equal(1, gearbox.GearIndex);
            Assert.True(top > 100f, "top wheel speed " + top);
            Assert.InRange(left.WheelAngularVelocity, -5f, 5f);
        }
    }
}
