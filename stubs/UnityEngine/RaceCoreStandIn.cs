// Stand-in for the Unity engine (UnityEngine.dll): Object.Instantiate, which clones a game object with its
// children and components (references inside the clone point at the clone's own objects and the objects of serializable
// classes in its lists are copies, as in Unity), and the
// untyped GetComponentsInChildren that the skier cluster calls, and finding a scene object that has no behaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        public static Object Instantiate(Object original)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var component = original as Component;
            GameObject source = component != null ? component.gameObject : original as GameObject;
            if (source == null) return original;
            var map = new Dictionary<object, object>();
            GameObject copy = CloneTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (object clone in map.Values)
            {
                if (clone is Component && !(clone is Transform)) Remap(clone, map);
            }
            foreach (object clone in new List<object>(map.Values))
            {
                var behaviour = clone as MonoBehaviour;
                if (behaviour != null && behaviour.gameObject.activeInHierarchy) behaviour.Awaken();
            }
            return component != null ? (Object)map[component] : copy;
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                CopyFields(c, clone);
                clone.name = copy.name;
                clone.gameObjectField = copy;
                copy.components.Add(clone);
                map[c] = clone;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.parent = copy.transform;
            }
            if (!source.activeSelf) copy.SetActive(false);
            return copy;
        }

        // the component's own state: every field below the engine's object, component and behaviour bases; of a script
        // (MonoBehaviour) only what Unity serializes, its public fields and those marked SerializeField (its private state,
        // e.g. what it made in Start, is the clone's own, not the original's)
        private static void CopyFields(object from, object to)
        {
            for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = !(from is MonoBehaviour) || (f.IsPublic && !f.IsNotSerialized) || f.IsDefined(typeof(SerializeField), false);
                    if (!f.IsInitOnly && serialized) f.SetValue(to, f.GetValue(from));
                }
            }
            var behaviour = from as Behaviour;
            if (behaviour != null) ((Behaviour)to).enabled = behaviour.enabled;
        }

        // an item of a list: an object of a serializable class is copied with its fields, as Unity serializes it
        private static object Copy(object item, Dictionary<object, object> map)
        {
            Type type = item == null ? null : item.GetType();
            if (type == null || !type.IsSerializable || !type.IsClass || type.IsArray || type.Assembly == typeof(object).Assembly || item is Object) return item;
            object copy = Activator.CreateInstance(type, true);
            CopyFields(item, copy);
            Remap(copy, map);
            return copy;
        }

        // fields that point into the original's hierarchy point into the clone's (lists and arrays: a new copy; a list's
        // serializable objects: copies)
        private static void Remap(object clone, Dictionary<object, object> map)
        {
            for (Type t = clone.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly) continue;
                    object value = f.GetValue(clone);
                    object mapped;
                    if (value == null) continue;
                    if (map.TryGetValue(value, out mapped))
                    {
                        f.SetValue(clone, mapped);
                    }
                    else if (value is Array)
                    {
                        var array = (Array)((Array)value).Clone();
                        for (int i = 0; i < array.Length; i++)
                        {
                            object item = array.GetValue(i);
                            if (item != null && map.TryGetValue(item, out mapped)) array.SetValue(mapped, i);
                        }
                        f.SetValue(clone, array);
                    }
                    else if (value is IList && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
                    {
                        var list = (IList)Activator.CreateInstance(value.GetType());
                        foreach (object item in (IList)value)
                        {
                            list.Add(item != null && map.TryGetValue(item, out mapped) ? mapped : Copy(item, map));
                        }
                        f.SetValue(clone, list);
                    }
                }
            }
        }
    }

    public sealed partial class GameObject
    {
        public Component[] GetComponentsInChildren(Type type)
        {
            var found = new List<Component>();
            Collect(this, type, found);
            return found.ToArray();
        }

        private static void Collect(GameObject go, Type type, List<Component> found)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.components)
            {
                if (type.IsInstanceOfType(c)) found.Add(c);
            }
            foreach (Transform child in go.transform.children) Collect(child.gameObject, type, found);
        }
    }

    public static partial class EngineLoop
    {
        /// <summary>The first active GameObject of the scene with the given name (one without behaviours too, as a track's meshes).</summary>
        internal static GameObject FindSceneObject(string name)
        {
            foreach (GameObject o in sceneObjects)
                if (o.name == name && o.activeInHierarchy) return o;
            return null;
        }

        /// <summary>The active GameObjects of the scene.</summary>
        internal static GameObject[] ActiveGameObjects()
        {
            return sceneObjects.FindAll(o => o.activeInHierarchy).ToArray();
        }
    }
}
