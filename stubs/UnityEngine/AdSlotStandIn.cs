// Stand-in for the Unity engine (UnityEngine.dll): what the ad slots and the GUI ad images use: layers (LayerMask.NameToLayer
// over Unity's built-in layer names and those the project adds; GameObject.layer), a material made from shader source
// (its shader named after the source's Shader "name"), Material.SetPass, the GL immediate-mode lines (kept: the vertices
// of the last Begin/End and their colour; nothing is drawn), Graphics.DrawTexture (recorded as a "Texture" draw call, as
// GUI.DrawTexture is), ScriptableObject.CreateInstance, Color.blue and a Vector2 divided by a number.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly Dictionary<string, int> layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }
        };

        /// <summary>The project's own layer names (its tag manager); a test or scene may add more.</summary>
        public static void AddLayer(string name, int layer) { layers[name] = layer; }

        /// <summary>The layer of that name, -1 for a name no layer has.</summary>
        public static int NameToLayer(string layerName)
        {
            int layer;
            return layerName != null && layers.TryGetValue(layerName, out layer) ? layer : -1;
        }
    }

    public partial class GameObject
    {
        public int layer { get; set; }
    }

    public partial class Material
    {
        /// <summary>A material with a shader made from its source (Unity's old constructor); the shader is named as the source names it.</summary>
        public Material(string contents)
        {
            string shaderName = contents ?? "";
            int start = shaderName.IndexOf('"');
            int end = start < 0 ? -1 : shaderName.IndexOf('"', start + 1);
            shaderName = end > start ? shaderName.Substring(start + 1, end - start - 1) : "";
            shader = Shader.Find(shaderName);
            name = shaderName;
        }

        /// <summary>The pass set for the GL drawing that follows (-1 before any).</summary>
        public int ActivePass { get; private set; } = -1;

        public bool SetPass(int pass) { ActivePass = pass; return true; }
    }

    public static class GL
    {
        public const int LINES = 1;

        private static readonly Stack<Matrix4x4> matrices = new Stack<Matrix4x4>();

        /// <summary>The vertices of the primitive being built or last ended, and their colour.</summary>
        public static readonly List<Vector3> Vertices = new List<Vector3>();

        public static Color CurrentColor { get; private set; }

        public static Matrix4x4 ModelMatrix { get; private set; } = Matrix4x4.identity;

        public static void PushMatrix() { matrices.Push(ModelMatrix); }

        public static void PopMatrix() { if (matrices.Count > 0) ModelMatrix = matrices.Pop(); }

        public static void MultMatrix(Matrix4x4 m) { ModelMatrix = ModelMatrix * m; }

        public static void Begin(int mode) { Vertices.Clear(); }

        public static void Color(Color c) { CurrentColor = c; }

        public static void Vertex(Vector3 v) { Vertices.Add(v); }

        public static void End() { }
    }

    public static partial class Graphics
    {
        public static void DrawTexture(Rect screenRect, Texture texture, Material mat)
        {
            GUI.DrawTexture(screenRect, texture, ScaleMode.StretchToFill);
        }
    }

    public partial class ScriptableObject
    {
        public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type); }

        public static T CreateInstance<T>() where T : ScriptableObject, new() { return new T(); }
    }

    public partial struct Color
    {
        public static Color blue { get { return new Color(0f, 0f, 1f, 1f); } }
    }

    public partial struct Vector2
    {
        public static Vector2 operator /(Vector2 a, float d) { return new Vector2(a.x / d, a.y / d); }
    }
}
