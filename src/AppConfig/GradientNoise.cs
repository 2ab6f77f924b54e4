/*
 * Produces smooth pseudo-random noise in one, two or three dimensions from gradients on an integer
 * lattice. The constructor fills a shuffled permutation of 0..255 and random unit gradients, then
 * repeats the first B+2 entries after the first B so nested lookups such as perm[perm[x] + y]
 * never need wrapping. Each NoiseND call splits every coordinate with Setup into cell indices and
 * fractional offsets and dots each corner's gradient with the offset from that corner. It then
 * blends the corner values with SCurve weights through Lerp. Tables come from a new System.Random
 * with its default seed, so separate instances give different fields, and every result is zero at
 * integer lattice points.
 */
using System;
using UnityEngine;

namespace AppConfig
{
    /*
     * Implements 1D, 2D and 3D smooth gradient noise functions.
     */
    
    public class GradientNoise
    {
        #region Constructors and Destructors

        public GradientNoise()
        {
            System.Random random = new System.Random();
            int i;
            for ( i = 0; i < B; i++ )
            {
                mcPermutation[i] = i;
                // Components are (r - 256) / 256 for r in 0..511, so each lies in [-1, 1) before
                // normalizing.
                mcGradientVector1[i] = ( random.Next( 2 * B ) - B ) / (float) B;
                for ( int j = 0; j < 2; j++ )
                {
                    mcGradientVector2[i, j] = ( random.Next( 2 * B ) - B ) / (float) B;
                }
                // Scales the 2D gradient to unit length so every corner contributes with equal
                // strength.
                Normalize2( ref mcGradientVector2[i, 0], ref mcGradientVector2[i, 1] );

                for ( int j = 0; j < 3; j++ )
                {
                    mcGradientVector3[i, j] = ( random.Next( 2 * B ) - B ) / (float) B;
                }
                Normalize3( ref mcGradientVector3[i, 0], ref mcGradientVector3[i, 1], ref mcGradientVector3[i, 2] );
            }

            // The fill loop leaves i at B, so this swaps each slot from 255 down to 1 with a
            // random slot in 0..255.
            while ( --i != 0 )
            {
                int j = mcPermutation[i];
                int k = random.Next( B );
                mcPermutation[i] = mcPermutation[k];
                mcPermutation[k] = j;
            }

            // Copies entries 0..B+1 into B..2B+1, filling all 2B+2 slots, so a summed index as
            // large as 255 + 255 stays inside the tables.
            for ( i = 0; i < B + 2; i++ )
            {
                mcPermutation[B + i] = mcPermutation[i];
                mcGradientVector1[B + i] = mcGradientVector1[i];
                for ( int j = 0; j < 2; j++ )
                {
                    mcGradientVector2[B + i, j] = mcGradientVector2[i, j];
                }
                for ( int j = 0; j < 3; j++ )
                {
                    mcGradientVector3[B + i, j] = mcGradientVector3[i, j];
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        ///     This is the 1D smooth noise function. It takes 1 value and returns a 1D noise value.
        /// </summary>
        public float Noise1D( float x )
        {
            int bx0;
            int bx1;
            float rx0;
            float rx1;

            Setup( x, out bx0, out bx1, out rx0, out rx1 );

            // The blend weight uses the offset from the left lattice point only; rx1 is always rx0
            // - 1.
            float sx = SCurve( rx0 );

            // These are our 2 noise values
            float u = rx0 * mcGradientVector1[mcPermutation[bx0]];
            // rx1 is negative, so this is the right corner's gradient applied to the offset
            // measured from that corner.
            float v = rx1 * mcGradientVector1[mcPermutation[bx1]];

            // Interpolate between the values
            return Lerp( sx, u, v );
        }

        /// <summary>
        ///     This is the 2D smooth noise function. It takes a 2D value and returns a noise value.
        /// </summary>
        public float Noise2D( float x, float y )
        {
            int bx0, bx1, by0, by1, b00, b10, b01, b11;
            float rx0, rx1, ry0, ry1;

            Setup( x, out bx0, out bx1, out rx0, out rx1 );
            Setup( y, out by0, out by1, out ry0, out ry1 );

            // Hashes the cell in two stages: permute the x cell, add the y cell, then permute
            // again. Summing two table values this way is why the tables are doubled.
            int i = mcPermutation[bx0];
            int j = mcPermutation[bx1];

            b00 = mcPermutation[i + by0];
            b10 = mcPermutation[j + by0];
            b01 = mcPermutation[i + by1];
            b11 = mcPermutation[j + by1];

            float sx = SCurve( rx0 );
            float sy = SCurve( ry0 );

            // Dots each corner's gradient with the offset from that corner; the bottom two corners
            // are blended along x first.
            float u = At2( rx0, ry0, mcGradientVector2[b00, 0], mcGradientVector2[b00, 1] );
            float v = At2( rx1, ry0, mcGradientVector2[b10, 0], mcGradientVector2[b10, 1] );
            float a = Lerp( sx, u, v );
            u = At2( rx0, ry1, mcGradientVector2[b01, 0], mcGradientVector2[b01, 1] );
            v = At2( rx1, ry1, mcGradientVector2[b11, 0], mcGradientVector2[b11, 1] );
            float b = Lerp( sx, u, v );

            // Blends the bottom and top rows along y for the final value.
            return Lerp( sy, a, b );
        }

        /// <summary>
        /// Same scheme as Noise2D with a third hashing stage: bz0 or bz1 is added to each 2D hash,
        /// giving eight corners blended first along x, then along y, then along z.
        /// </summary>
        public float Noise3D( float x, float y, float z )
        {
            int bx0, bx1, by0, by1, bz0, bz1, b00, b01, b10, b11;
            float rx0, rx1, ry0, ry1, rz0, rz1, sy, sz, a, b, c, d, t, u, v;
            Setup( x, out bx0, out bx1, out rx0, out rx1 );
            Setup( y, out by0, out by1, out ry0, out ry1 );
            Setup( z, out bz0, out bz1, out rz0, out rz1 );

            int i = mcPermutation[bx0];
            int j = mcPermutation[bx1];

            b00 = mcPermutation[i + by0];
            b10 = mcPermutation[j + by0];
            b01 = mcPermutation[i + by1];
            b11 = mcPermutation[j + by1];

            t = SCurve( rx0 );
            sy = SCurve( ry0 );
            sz = SCurve( rz0 );

            u = At3( rx0, ry0, rz0, mcGradientVector3[b00 + bz0, 0], mcGradientVector3[b00 + bz0, 1], mcGradientVector3[b00 + bz0, 2] );
            v = At3( rx1, ry0, rz0, mcGradientVector3[b10 + bz0, 0], mcGradientVector3[b10 + bz0, 1], mcGradientVector3[b10 + bz0, 2] );
            a = Lerp( t, u, v );
            u = At3( rx0, ry1, rz0, mcGradientVector3[b01 + bz0, 0], mcGradientVector3[b01 + bz0, 1], mcGradientVector3[b01 + bz0, 2] );
            v = At3( rx1, ry1, rz0, mcGradientVector3[b11 + bz0, 0], mcGradientVector3[b11 + bz0, 1], mcGradientVector3[b11 + bz0, 2] );
            b = Lerp( t, u, v );
            c = Lerp( sy, a, b );
            // Repeats the four corners on the far z face, using bz1 and the negative offset rz1.
            u = At3( rx0, ry0, rz1, mcGradientVector3[b00 + bz1, 0], mcGradientVector3[b00 + bz1, 1], mcGradientVector3[b00 + bz1, 2] );
            v = At3( rx1, ry0, rz1, mcGradientVector3[b10 + bz1, 0], mcGradientVector3[b10 + bz1, 1], mcGradientVector3[b10 + bz1, 2] );
            a = Lerp( t, u, v );
            u = At3( rx0, ry1, rz1, mcGradientVector3[b01 + bz1, 0], mcGradientVector3[b01 + bz1, 1], mcGradientVector3[b01 + bz1, 2] );
            v = At3( rx1, ry1, rz1, mcGradientVector3[b11 + bz1, 0], mcGradientVector3[b11 + bz1, 1], mcGradientVector3[b11 + bz1, 2] );
            b = Lerp( t, u, v );
            d = Lerp( sy, a, b );
            return Lerp( sz, c, d );
        }

        /// <summary>
        /// Dot product of the offset from a corner with that corner's gradient.
        /// </summary>
        private float At2( float rx, float ry, float gx, float gy )
        {
            return rx * gx + ry * gy;
        }

        private float At3( float rx, float ry, float rz, float gx, float gy, float gz )
        {
            return rx * gx + ry * gy + rz * gz;
        }

        /// <summary>
        /// Returns a when t is 0 and b when t is 1; t between them mixes linearly.
        /// </summary>
        private float Lerp( float t, float a, float b )
        {
            return a + t * ( b - a );
        }

        /// <summary>
        /// Divides by the length; a zero-length vector would give NaN components.
        /// </summary>
        private void Normalize2( ref float x, ref float y )
        {
            float s = (float) Math.Sqrt( x * x + y * y );
            x = x / s;
            y = y / s;
        }

        private void Normalize3( ref float x, ref float y, ref float z )
        {
            float s = (float) Math.Sqrt( x * x + y * y + z * z );
            x = x / s;
            y = y / s;
            z = z / s;
        }

        /// <summary>
        /// Smoothstep 3t² - 2t³: 0 at t = 0, 0.5 at t = 0.5 and 1 at t = 1, with zero slope at both
        /// ends so neighbouring cells meet without creases.
        /// </summary>
        private float SCurve( float t )
        {
            return t * t * ( 3.0F - 2.0F * t );
        }

        /// <summary>
        /// Splits a coordinate into cell indices and offsets. Example: v = 2.3 gives t = 4098.3, b0
        /// = 4098 &amp; 255 = 2, b1 = 3, r0 ≈ 0.3 and r1 ≈ -0.7; v = -0.25 gives b0 = 255, b1 = 0
        /// and r0 = 0.75.
        /// </summary>
        private void Setup( float v, out int b0, out int b1, out float r0, out float r1 )
        {
            float t = v + N;
            b0 = ( (int) t ) & BM;
            b1 = ( b0 + 1 ) & BM;
            r0 = t - (int) t;
            r1 = r0 - 1.0F;
        }

        #endregion

        #region Constants

        /// <summary>
        /// Table size; BM = B - 1 works as a wrap-around mask only because B is a power of two.
        /// </summary>
        private const int B = 0x100;
        private const int BM = 0xff;

        /// <summary>
        /// Added before truncating so inputs down to -4096 become positive, where the int cast acts
        /// like floor; below that the cast rounds toward zero and cells shift.
        /// </summary>
        private const int N = 0x1000;

        #endregion

        #region Fields

        /// <summary>
        /// Each table holds 2B + 2 entries: B shuffled or random values followed by a repeat of the
        /// first B + 2.
        /// </summary>
        private float[] mcGradientVector1 = new float[B + B + 2];
        private float[,] mcGradientVector2 = new float[B + B + 2, 2];
        private float[,] mcGradientVector3 = new float[B + B + 2, 3];

        private int[] mcPermutation = new int[B + B + 2];

        #endregion
    }
}
