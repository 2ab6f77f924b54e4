using System;

namespace AppConfig
{
    /*
     * Fractal noise: several octaves of the smooth gradient noise, each one finer
     * (by the lacunarity) and weaker (by the roughness exponent) than the one before.
     */
    public class NoiseGenerator
    {
        private readonly GradientNoise mcNoise;
        private readonly float mcLacunarity;
        private readonly float mcOctaves;
        private readonly int mcIntOctaves;
        private readonly float[] mcExponent;

        public NoiseGenerator( float roughness, float lacunarity, float octaves )
        {
            mcLacunarity = lacunarity;
            mcOctaves = octaves;
            mcIntOctaves = (int) octaves;
            mcExponent = new float[mcIntOctaves + 1];
            float frequency = 1.0f;
            for ( int i = 0; i < mcIntOctaves + 1; i++ )
            {
                mcExponent[i] = (float) Math.Pow( frequency, -roughness );
                frequency *= lacunarity;
            }
            mcNoise = new GradientNoise();
        }

        /// <summary>
        ///     Hybrid multifractal of the 2D noise at (x, y); offset lifts each octave's signal before it is weighted.
        /// </summary>
        public float A( float x, float y, float offset )
        {
            float result = ( mcNoise.Noise2D( x, y ) + offset ) * mcExponent[0];
            float weight = result;
            x *= mcLacunarity;
            y *= mcLacunarity;
            int i;
            for ( i = 1; i < mcIntOctaves; i++ )
            {
                if ( weight > 1.0f )
                {
                    weight = 1.0f;
                }
                float signal = ( mcNoise.Noise2D( x, y ) + offset ) * mcExponent[i];
                result += weight * signal;
                weight *= signal;
                x *= mcLacunarity;
                y *= mcLacunarity;
            }
            float remainder = mcOctaves - mcIntOctaves;
            result += remainder * mcNoise.Noise2D( x, y ) * mcExponent[i];
            return result;
        }
    }
}
