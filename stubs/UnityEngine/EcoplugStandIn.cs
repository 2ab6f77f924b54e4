// Part of the engine stand-in: the members that the shop, achievement and notification states call.
using System;
using System.Collections;

namespace UnityEngine
{
    public static partial class Mathf
    {
        public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
    }

    public partial class MonoBehaviour
    {
        /// <summary>Stops the coroutine that was started with this routine (it is not stepped again).</summary>
        public void StopCoroutine(IEnumerator routine)
        {
            coroutines.RemoveAll(c => c.Runs(routine));
        }
    }

    public sealed partial class Coroutine
    {
        internal bool Runs(IEnumerator routine) { return routines.Count > 0 && routines.ToArray()[routines.Count - 1] == routine; }
    }
}
