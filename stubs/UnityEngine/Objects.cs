// Stand-in for the Unity engine (UnityEngine.dll): objects, components, transforms and
// MonoBehaviours with their lifecycle. EngineLoop (Loop.cs) calls the lifecycle each frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        public string name { get; set; }
        internal bool dead;  // destroyed, once its OnDisable and OnDestroy have run: it compares equal to null

        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            // Destruction waits for EngineLoop's next RunFrame, which destroys queued objects
            // before any Start or Update runs; Unity instead destroys them after the current
            // Update loop, before that frame is rendered.
            EngineLoop.DestroyLater(obj);
        }

        internal virtual void DestroyNow() { }
    }

    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            var t = new Transform();
            t.name = name;
            t.gameObjectField = this;
            components.Add(t);
            EngineLoop.AddToScene(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public Component AddComponent(Type type)
        {
            AddRequired(type);
            var c = (Component)Activator.CreateInstance(type, true);
            c.name = name;
            c.gameObjectField = this;
            components.Add(c);
            var b = c as MonoBehaviour;
            if (b != null) b.Deserialize();
            if (b != null && activeInHierarchy) b.Awaken();
            return c;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

        internal override void DestroyNow()
        {
            foreach (Transform child in new List<Transform>(transform.children)) child.gameObject.DestroyNow();
            foreach (var c in new List<Component>(components)) c.DestroyNow();
            transform.parent = null;
            EngineLoop.RemoveFromScene(this);
            dead = true;
        }
    }

    public partial class Component : Object
    {
        internal GameObject gameObjectField;

        public GameObject gameObject { get { return gameObjectField; } }
        public Transform transform { get { return gameObjectField.transform; } }

        public T GetComponent<T>() where T : Component { return gameObjectField.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObjectField.GetComponent(type); }

        internal override void DestroyNow()
        {
            // A Transform passed to Destroy stays in the component list here yet is marked dead;
            // Unity refuses to destroy a Transform and logs an error.
            if (gameObjectField != null && !(this is Transform)) gameObjectField.components.Remove(this);
            dead = true;
        }
    }

    public partial class Transform : Component, IEnumerable
    {
        private Transform parentField;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get { return parentField; }
            set
            {
                // Reparenting keeps localPosition, localRotation and localScale, so the world pose
                // moves with the new parent; Unity's parent setter keeps the world pose and
                // rewrites the local values.
                if (parentField != null) parentField.children.Remove(this);
                parentField = value;
                if (value != null) value.children.Add(this);
            }
        }

        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        public Quaternion rotation
        {
            get { return parentField == null ? localRotation : parentField.rotation * localRotation; }
            set { localRotation = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value; }
        }

        public Vector3 position
        {
            get { return parentField == null ? localPosition : parentField.TransformPoint(localPosition); }
            set { localPosition = parentField == null ? value : parentField.InverseTransformPoint(value); }
        }

        /// <summary>
        /// Only this transform's own localScale is applied, not its ancestors'; Unity's
        /// TransformPoint uses the full world matrix, so the results differ under a scaled parent.
        /// </summary>
        public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(localScale, p); }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(local.x / localScale.x, local.y / localScale.y, local.z / localScale.z);
        }

        public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }
    }

    public partial class Behaviour : Component
    {
        private bool enabledField = true;

        public bool enabled
        {
            get { return enabledField; }
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                var b = this as MonoBehaviour;
                if (b != null && b.awake) b.Call(value ? "OnEnable" : "OnDisable");
            }
        }
    }

    /// <summary>Base of the game's behaviours; EngineLoop calls the messages that a subclass declares.</summary>
    public partial class MonoBehaviour : Behaviour
    {
        internal bool awake;
        internal bool started;
        internal bool destroyed;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        internal void Awaken()
        {
            awake = true;
            EngineLoop.Register(this);
            Call("Awake");
            if (enabled) Call("OnEnable");
        }

        /// <summary>Unity's serializer leaves no public string, list or array field of a new behaviour null.</summary>
        internal void Deserialize()
        {
            foreach (FieldInfo f in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (f.IsInitOnly || f.GetValue(this) != null) continue;
                if (f.FieldType == typeof(string)) f.SetValue(this, "");
                else if (f.FieldType.IsArray) f.SetValue(this, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(this, Activator.CreateInstance(f.FieldType));
            }
        }

        /// <summary>Sends a message; as in Unity, an exception that it throws is logged and the frame goes on.</summary>
        internal void Call(string message)
        {
            MethodInfo m = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, Type.EmptyTypes, null);
            if (m == null) return;
            try
            {
                var routine = m.Invoke(this, null) as IEnumerator;
                if (routine != null) StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal bool Has(string message)
        {
            return GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, Type.EmptyTypes, null) != null;
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(routine);
            coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopAllCoroutines() { coroutines.Clear(); }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            destroyed = true;
            if (awake && enabled) Call("OnDisable");
            if (awake) Call("OnDestroy");
            EngineLoop.Unregister(this);
            base.DestroyNow();
        }
    }

    public partial class YieldInstruction
    {
        internal virtual bool KeepWaiting() { return false; }
    }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        private readonly float until;
        /// <summary>
        /// The wait starts when the object is made, not when it is yielded as in Unity, so an
        /// instance that is kept and yielded again later does not wait again.
        /// </summary>
        public WaitForSeconds(float seconds) { until = Time.time + seconds; }
        internal override bool KeepWaiting() { return Time.time < until; }
    }

    public sealed partial class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
        private YieldInstruction waitingFor;
        internal bool done;

        internal Coroutine(IEnumerator routine) { routines.Push(routine); }

        internal override bool KeepWaiting() { return !done; }

        /// <summary>Runs the routine up to its next yield that waits; called once a frame.</summary>
        internal void Step()
        {
            if (waitingFor != null && waitingFor.KeepWaiting()) return;
            waitingFor = null;
            while (routines.Count > 0)
            {
                IEnumerator top = routines.Peek();
                if (!top.MoveNext())
                {
                    routines.Pop();
                    continue;
                }
                var nested = top.Current as IEnumerator;
                if (nested != null)
                {
                    routines.Push(nested);
                    continue;
                }
                waitingFor = top.Current as YieldInstruction;
                return;
            }
            done = true;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed partial class RequireComponentAttribute : Attribute
    {
        public readonly Type m_Type0;

        /// <summary>
        /// Only the one-type form exists here; Unity also has constructors that take two or three
        /// types.
        /// </summary>
        public RequireComponentAttribute(Type type) { m_Type0 = type; }
    }
}

namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public sealed partial class ExecuteInEditModeAttribute : System.Attribute { }
}
