// Stand-in for the Unity engine (UnityEngine.dll): the search for one scene object of a type; PlayerPrefs.DeleteAll.
using System;

namespace UnityEngine
{
    public partial class Object
    {
        /// <summary>The first live object of the type, or null.</summary>
        public static Object FindObjectOfType(Type type)
        {
            Object[] found = FindObjectsOfType(type);
            return found.Length > 0 ? found[0] : null;
        }
    }

    public static partial class PlayerPrefs
    {
        /// <summary>Removes every key (saved with the next Save, as the other changes).</summary>
        public static void DeleteAll() { Values.Clear(); }
    }
}
