using System;

namespace Achievements
{
    // Float math helpers of the physics code. The obfuscator left them short names; what each does is read off its callers.
    public static class MathUtil
    {
        public static float Lerp(float from, float to, float t)
        {
            return from + (to - from) * t;
        }

        // of two damping controls (1: no damping, below 1: damped), the one that damps more
        public static float DampBetweenValues(float control, float other)
        {
            return Math.Min(control, other);
        }

        public static float Abs(float value)
        {
            return Math.Abs(value);
        }

        // larger of the two
        public static float b(float lhs, float rhs)
        {
            return Math.Max(lhs, rhs);
        }

        // arc tangent
        public static float b(float value)
        {
            return (float)Math.Atan(value);
        }

        // smaller of the two
        public static float C(float lhs, float rhs)
        {
            return Math.Min(lhs, rhs);
        }

        // value held between min and max
        public static float A(float value, float min, float max)
        {
            // min is tested first. A NaN value fails both tests and is returned unchanged.
            if (value < min)
            {
                return min;
            }
            if (value > max)
            {
                return max;
            }
            return value;
        }

        // angle of the point (x, y) from the x axis: atan2(y, x), y given first
        public static float A(float y, float x)
        {
            return (float)Math.Atan2(y, x);
        }

        // square root
        public static float H(float value)
        {
            // A negative value gives NaN.
            return (float)Math.Sqrt(value);
        }

        // one over the square root
        public static float e(float value)
        {
            // Zero gives positive infinity, and a negative value gives NaN.
            return 1f / (float)Math.Sqrt(value);
        }

        // arc cosine
        public static float a(float value)
        {
            // Outside -1..1 the result is NaN, so a dot product rounded just past 1 needs holding
            // first.
            return (float)Math.Acos(value);
        }

        // remainder of value / divisor (sign of value)
        public static float a(float value, float divisor)
        {
            // The C# float remainder keeps the sign of value, so a(-7, 3) is -1, not 2. A zero
            // divisor gives NaN.
            return value % divisor;
        }

        // cosine
        public static float c(float radians)
        {
            return (float)Math.Cos(radians);
        }

        // value to the power of exponent
        public static float c(float value, float exponent)
        {
            // A negative value with a fractional exponent gives NaN.
            return (float)Math.Pow(value, exponent);
        }

        // sine
        public static float g(float radians)
        {
            return (float)Math.Sin(radians);
        }

        // tangent
        public static float h(float radians)
        {
            return (float)Math.Tan(radians);
        }

        // e to the power of value
        public static float D(float value)
        {
            return (float)Math.Exp(value);
        }

        // whether the two values have opposite signs (a velocity that reversed between two steps)
        public static bool B(float previous, float current)
        {
            // Zero on either side never counts as a reversal. Two tiny values whose product
            // underflows are not counted either: 1e-30 times -1e-30 becomes -0, which is not below
            // 0.
            return previous * current < 0f;
        }
    
        // absolute value
        public static float d(float value)
        {
            return Math.Abs(value);
        }

        // absolute value
        public static float A(float value)
        {
            return Math.Abs(value);
        }

        // the largest whole number not above value
        public static float E(float value)
        {
            // Rounds toward negative infinity, so E(-1.5) is -2.
            return (float)Math.Floor(value);
        }

        // whether the value is below zero (the side of a line a point lies on)
        public static bool G(float value)
        {
            // -0 and NaN both give false.
            return value < 0f;
        }
    }
}
