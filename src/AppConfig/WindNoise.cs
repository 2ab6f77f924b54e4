/*
 * Samples scalar turbulence and a three-component wind vector over Time.time from a single
 * NoiseGenerator, created on first use and shared by all callers.
 */
using UnityEngine;

namespace AppConfig
{
    public class WindNoise
    {
        private static NoiseGenerator mcPerlin1;

        #region Public Methods

        public static float SampleTurbulence( float speed )
        {
            // With speed 1, one second of game time advances t by 0.01; turbulence then scales t
            // by a further 0.01, so it changes 100 times more slowly than the wind vector.
            float t = Time.time*0.01f*speed;
            return Generator().A( t*0.01f, 15.7f, 0.65f );
        }

        public static Vector3 SampleWindVector( float speed )
        {
            float t = Time.time*0.01f*speed;
            // The three calls differ only in their second argument, so each axis gets its own
            // value.
            return new Vector3( Generator().A( t, 15.73f, 0.58f ), Generator().A( t, 63.94f, 0.58f ), Generator().A( t, 0.2f, 0.58f ) );
        }

        #endregion

        #region Methods

        private static NoiseGenerator Generator()
        {
            if ( mcPerlin1 == null )
            {
                mcPerlin1 = new NoiseGenerator( 1.27f, 2.04f, 8.36f );
            }
            return mcPerlin1;
        }

        #endregion
    }
}
