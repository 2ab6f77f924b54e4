/*
 * Emits snow spray particles from a skier's particle emitters on each call while the skier has not
 * yet reached FINISHANIMATION. The spray's size and velocity come from the controller's lean and
 * carve values, the skier's speed and the weather. A larger puff is added every fifteenth frame
 * when the spray is strong.
 */
namespace Skiing
{
    using Magic.Game.Common.User;
    using System.Runtime.CompilerServices;
    using UnityEngine;

    public class SnowParticleEffect
    {
        private SkierController controller;
        private bool sizeInitialized;
        private SkierRun skier;
        private float baseSize;
        private Weather weather;

        public SnowParticleEffect(SkierRun skier, SkierController controller, Weather weather)
        {
            this.skier = skier;
            this.controller = controller;
            this.weather = weather;
        }

        public void EmitSnow(int frame)
        {
            if (((SkierBase) this.skier).GetStatus() < SkierBase.SkierStatus.FINISHANIMATION)
            {
                // The first emitter's minimum size is read once as the base size, with 0.5 used
                // when the setup has no emitters.
                if (!this.sizeInitialized)
                {
                    this.sizeInitialized = true;
                    if (this.skier.Setup.SkierSnowParticles.Length > 0)
                    {
                        this.baseSize = this.skier.Setup.SkierSnowParticles[0].minSize;
                    }
                    else
                    {
                        this.baseSize = 0.5f;
                    }
                }
                float carve = Mathf.Abs((float) (this.controller.LeanAngle - this.controller.CarveDepth));
                float intensity = 0f;
                // Intensity is the gap between DisablePhysics() and Hide() divided by 5 and capped
                // at 1, and it is set only when the first has the larger magnitude: 4 and 2 give
                // 0.4, while 8 and 1 give 1.
                if (Mathf.Abs(this.skier.DisablePhysics()) > Mathf.Abs(this.skier.Hide()))
                {
                    intensity = Mathf.Min(1f, (Mathf.Abs(this.skier.DisablePhysics() - this.skier.Hide()) / 5f));
                }
                if (!this.skier.IsActive2() && !this.skier.IsStopped() && (intensity > 0f))
                {
                    // Speed 25 gives a scale of 1, speeds of 15 or below are held at the 0.5
                    // floor, and the scale reaches its 1.25 ceiling at speed 30.
                    float speedScale = (this.skier.GetSpeed() - 5f) / 20f;
                    speedScale = Mathf.Clamp(speedScale, 0.5f, 1.25f);
                    Vector3 velocity = (((this.controller.LeftSkiDirection().A() * carve) * speedScale) * 0.5f) + this.controller.RightSkiDirection().A();
                    float sizeFactor = 1f;
                    float largeSizeFactor = 1f;
                    // Ice shrinks both particle sizes; snow makes the regular spray larger but the
                    // large puffs smaller.
                    if (this.weather == Weather.ICE)
                    {
                        sizeFactor = 0.8f;
                        largeSizeFactor = 0.7f;
                    }
                    else if (this.weather == Weather.SNOW)
                    {
                        sizeFactor = 1.2f;
                        largeSizeFactor = 0.4f;
                    }
                    // The spray velocity is reversed when LeanAngle is below CarveDepth.
                    if (this.controller.LeanAngle < this.controller.CarveDepth)
                    {
                        velocity = velocity * -1f;
                    }
                    foreach (ParticleEmitter emitter in this.skier.Setup.SkierSnowParticles)
                    {
                        float size = ((this.baseSize * speedScale) * intensity) * sizeFactor;
                        emitter.minSize = size;
                        emitter.maxSize = size * 1.2f;
                        emitter.worldVelocity = velocity;
                        emitter.Emit(1);
                    }
                    // Large puffs have size 2.5 × intensity × the weather factor and move at half
                    // the controller's velocity.
                    if (((frame % 15) == 0) && (intensity > 0.2f))
                    {
                        float largeSize = (2.5f * intensity) * largeSizeFactor;
                        foreach (ParticleEmitter largeEmitter in this.skier.Setup.SkierLargeSnowParticles)
                        {
                            largeEmitter.minSize = largeSize;
                            largeEmitter.maxSize = largeSize * 1.2f;
                            largeEmitter.worldVelocity = this.controller.GetVelocity().A() * 0.5f;
                            largeEmitter.Emit(1);
                        }
                    }
                }
            }
        }
    }
}
