using System;

namespace Achievements
{
    // The game's own 2D vector (X, Y) of the physics code.
    public struct Point2
    {
        /// <summary>
        /// Any index other than 0 or 1, negative ones included, throws and is never clamped.
        /// </summary>
        public float X;
        public float Y;

        public Point2(float x, float y)
        {
            this.X = x;
            this.Y = y;
        }

        // component 0 or 1 (X, Y)
        public float A(int index)
        {
            switch (index)
            {
                case 0: return this.X;
                case 1: return this.Y;
            }
            throw new IndexOutOfRangeException("Point2 index " + index);
        }

        // sets component 0 or 1 (X, Y)
        public void A(int index, float value)
        {
            switch (index)
            {
                case 0: this.X = value; return;
                case 1: this.Y = value; return;
            }
            throw new IndexOutOfRangeException("Point2 index " + index);
        }
    
        // dot product
        public static float B(Point2 lhs, Point2 rhs)
        {
            // Example: (1, 2) · (3, 4) = 3 + 8 = 11.
            return lhs.X * rhs.X + lhs.Y * rhs.Y;
        }
    }
}
