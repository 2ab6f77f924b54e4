using Http;
using VehiclePhysics;
using Xunit;

namespace Game.Tests
{
    /// <summary>J16: brakes and the gearbox of a vehicle.</summary>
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
    }
}
