// Stand-in for the Unity engine (UnityEngine.dll): the Java bridge that the game's plug-in managers call on an
// Android device (AndroidJavaObject, AndroidJavaClass, AndroidJNI), UnityPlayer.UnitySendMessage by which a Java
// plug-in answers (delivered at the start of the next frame, as Unity does), Profiler's heap size and
// Application.ExternalEval and WWWForm (a request's form fields). A "Java class" is a loaded .NET type of the same simple name (the platform plug-in
// stand-ins in stubs/Plugins); its static fields are the plug-in objects.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>A Java object: Call runs one of its methods (a plug-in stand-in overrides them).</summary>
    public class AndroidJavaObject : IDisposable
    {
        public virtual void Call(string methodName, params object[] args)
        {
            Debug.LogWarning("AndroidJavaObject " + GetType().Name + ": no method " + methodName);
        }

        public virtual T Call<T>(string methodName, params object[] args)
        {
            Debug.LogWarning("AndroidJavaObject " + GetType().Name + ": no method " + methodName);
            return default(T);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>A Java class found by name among the loaded types (its simple name after the last dot).</summary>
    public class AndroidJavaClass : AndroidJavaObject
    {
        private readonly Type type;

        public AndroidJavaClass(string className)
        {
            type = AndroidJNI.Lookup(className);
        }

        public T GetStatic<T>(string fieldName)
        {
            if (type == null) return default(T);
            FieldInfo field = type.GetField(fieldName, BindingFlags.Public | BindingFlags.Static);
            if (field != null) return (T)field.GetValue(null);
            PropertyInfo property = type.GetProperty(fieldName, BindingFlags.Public | BindingFlags.Static);
            return property != null ? (T)property.GetValue(null) : default(T);
        }
    }

    public static class AndroidJNI
    {
        public static int AttachCurrentThread()
        {
            return 0;
        }

        /// <summary>Non-zero when a loaded type carries the class's simple name.</summary>
        public static IntPtr FindClass(string name)
        {
            Type type = Lookup(name);
            return type == null ? IntPtr.Zero : new IntPtr(type.MetadataToken);
        }

        public static void ExceptionClear()
        {
        }

        internal static Type Lookup(string className)
        {
            string simple = className.Substring(className.LastIndexOf('.') + 1);
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic) continue;
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type t in types)
                    if (t != null && t.Name == simple && t.IsClass && t.IsAbstract && t.IsSealed) return t;
            }
            return null;
        }
    }

    /// <summary>The Java side of the engine: a plug-in sends its answers to a GameObject's method by name.</summary>
    public static class UnityPlayer
    {
        internal static readonly List<string[]> queued = new List<string[]>();

        public static void UnitySendMessage(string gameObject, string methodName, string message)
        {
            lock (queued) queued.Add(new[] { gameObject, methodName, message });
        }
    }

    public static partial class EngineLoop
    {
        /// <summary>A new run: no message of the Java side is pending and the application is not quitting.</summary>
        internal static void ResetDevice()
        {
            lock (UnityPlayer.queued) UnityPlayer.queued.Clear();
            Application.ResetQuit();
        }

        /// <summary>Hands each message that the Java side sent to the method of that name on the named object's behaviours.</summary>
        internal static void DeliverJavaMessages()
        {
            string[][] due;
            lock (UnityPlayer.queued) { due = UnityPlayer.queued.ToArray(); UnityPlayer.queued.Clear(); }
            foreach (string[] m in due)
            {
                GameObject target = GameObject.Find(m[0]);
                if (target == null) { Debug.LogWarning("UnitySendMessage: no object " + m[0]); continue; }
                foreach (Component c in target.components.ToArray())
                {
                    MethodInfo method = c.GetType().GetMethod(m[1], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(string) }, null);
                    if (method != null) method.Invoke(c, new object[] { m[2] });
                }
            }
        }
    }

    public static class Profiler
    {
        /// <summary>The managed heap in use.</summary>
        public static uint usedHeapSize { get { return (uint)GC.GetTotalMemory(false); } }
    }

    public static partial class Application
    {
        /// <summary>The last script handed to the hosting web page (there is none: it is kept, not run).</summary>
        public static string evaluatedScript;

        public static void ExternalEval(string script) { evaluatedScript = script; }

        internal static void ResetQuit() { isQuitting = false; }
    }
}

namespace UnityEngine
{
    /// <summary>Form data of a web request: its fields and binary parts by name.</summary>
    public class WWWForm
    {
        public readonly Dictionary<string, string> fields = new Dictionary<string, string>();

        public readonly Dictionary<string, byte[]> binaryData = new Dictionary<string, byte[]>();

        public void AddField(string fieldName, string value)
        {
            fields[fieldName] = value;
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            binaryData[fieldName] = contents;
            fields[fieldName] = fileName ?? fieldName;
        }
    }
}
