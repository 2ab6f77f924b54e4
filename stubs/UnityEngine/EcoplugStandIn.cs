// Part of the engine stand-in: the members that the shop and achievement screens call.
using System;

namespace UnityEngine
{
    public static partial class Mathf
    {
        public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
    }
}
