// Stand-in for the Unity engine (UnityEngine.dll): the particle system keeps the particles that
// are set on it and draws nothing.
namespace UnityEngine
{
    public sealed partial class ParticleSystem : Component
    {
        private Particle[] particles = new Particle[0];

        public partial struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
        }

        public int GetParticles(Particle[] target)
        {
            int n = System.Math.Min(target.Length, particles.Length);
            System.Array.Copy(particles, target, n);
            return n;
        }

        public void SetParticles(Particle[] source, int size)
        {
            particles = new Particle[size];
            System.Array.Copy(source, particles, size);
        }
    }
}
