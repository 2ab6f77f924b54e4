// Stand-in for the Unity engine (UnityEngine.dll): the scene's rendering, audio, particle and collision
// members that the game's scene behaviours (avatar, decals, LOD, effects, weather, sound, FPS display) call.
// Math is computed for real (Vector4, Color32, Bounds, Plane, Matrix4x4, the camera's frustum and viewport
// point); textures keep their pixels; meshes, materials, renderers, cameras, lights, particles, audio sources
// and GUI texts keep what is set on them and draw or play nothing (an audio source counts its plays and is
// playing until its clip's length has passed).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public partial struct Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static implicit operator Vector3(Vector4 v) { return new Vector3(v.x, v.y, v.z); }
        public static implicit operator Vector4(Vector3 v) { return new Vector4(v.x, v.y, v.z, 0f); }
    }

    [Serializable]
    public partial struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static implicit operator Color32(Color c)
        {
            return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        }

        public static implicit operator Color(Color32 c) { return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }

        private static byte ToByte(float f) { return (byte)Math.Round(Mathf.Clamp01(f) * 255f); }

        public override string ToString() { return string.Format("RGBA({0}, {1}, {2}, {3})", r, g, b, a); }
    }

    public partial struct Color
    {
        public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
        public static Color green { get { return new Color(0f, 1f, 0f, 1f); } }
        public static Color yellow { get { return new Color(1f, 0.92156863f, 0.015686275f, 1f); } }
        public static Color magenta { get { return new Color(1f, 0f, 1f, 1f); } }
        public static Color clear { get { return new Color(0f, 0f, 0f, 0f); } }
        public float grayscale { get { return 0.299f * r + 0.587f * g + 0.114f * b; } }

        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return r;
                    case 1: return g;
                    case 2: return b;
                    case 3: return a;
                    default: throw new IndexOutOfRangeException("Invalid Color index");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: r = value; break;
                    case 1: g = value; break;
                    case 2: b = value; break;
                    case 3: a = value; break;
                    default: throw new IndexOutOfRangeException("Invalid Color index");
                }
            }
        }

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        public static bool operator ==(Color a, Color b) { return a.r == b.r && a.g == b.g && a.b == b.b && a.a == b.a; }
        public static bool operator !=(Color a, Color b) { return !(a == b); }
        public override bool Equals(object other) { return other is Color && this == (Color)other; }
        public override int GetHashCode() { return r.GetHashCode() ^ g.GetHashCode() << 2 ^ b.GetHashCode() >> 2 ^ a.GetHashCode() >> 1; }
    }

    /// <summary>An axis-aligned box, computed for real.</summary>
    [Serializable]
    public partial struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = size * 0.5f;
        }

        public Vector3 size { get { return extents * 2f; } set { extents = value * 0.5f; } }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            extents = (max - min) * 0.5f;
            center = min + extents;
        }

        public void Encapsulate(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            SetMinMax(new Vector3(Math.Min(lo.x, point.x), Math.Min(lo.y, point.y), Math.Min(lo.z, point.z)),
                new Vector3(Math.Max(hi.x, point.x), Math.Max(hi.y, point.y), Math.Max(hi.z, point.z)));
        }

        public void Encapsulate(Bounds bounds)
        {
            Encapsulate(bounds.min);
            Encapsulate(bounds.max);
        }

        public bool Contains(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
        }

        /// <summary>The squared distance from the point to the box (0 inside).</summary>
        public float SqrDistance(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            float dx = Math.Max(0f, Math.Max(lo.x - point.x, point.x - hi.x));
            float dy = Math.Max(0f, Math.Max(lo.y - point.y, point.y - hi.y));
            float dz = Math.Max(0f, Math.Max(lo.z - point.z, point.z - hi.z));
            return dx * dx + dy * dy + dz * dz;
        }

        public override string ToString() { return "Center: " + center + ", Extents: " + extents; }
    }

    /// <summary>A plane: normal and distance from the origin, computed for real.</summary>
    public partial struct Plane
    {
        public Vector3 normal;
        public float distance;

        public Plane(Vector3 inNormal, float d)
        {
            normal = inNormal.normalized;
            distance = d;
        }

        public float GetDistanceToPoint(Vector3 point) { return Vector3.Dot(normal, point) + distance; }
    }

    /// <summary>A 4x4 matrix (column vectors as in Unity), computed for real.</summary>
    public partial struct Matrix4x4
    {
        public Vector4 GetColumn(int i)
        {
            switch (i)
            {
                case 0: return new Vector4(m00, m10, m20, m30);
                case 1: return new Vector4(m01, m11, m21, m31);
                case 2: return new Vector4(m02, m12, m22, m32);
                case 3: return new Vector4(m03, m13, m23, m33);
                default: throw new IndexOutOfRangeException("Invalid column index!");
            }
        }
    }

    public static partial class Random
    {
        /// <summary>
        /// The numbers come from System.Random, so a given seed yields a different sequence than
        /// Unity's generator gives for the same seed.
        /// </summary>
        private static System.Random generator = new System.Random();

        /// <summary>Seeds the generator, as UnityEngine.Random.seed does.</summary>
        public static int seed { set { generator = new System.Random(value); } }

        /// <summary>
        /// Max itself never comes out here, since NextDouble stays below 1; Unity's float Range can
        /// return max.
        /// </summary>
        public static float Range(float min, float max) { return min + (float)generator.NextDouble() * (max - min); }
        public static int Range(int min, int max) { return max <= min ? min : generator.Next(min, max); }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed partial class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed partial class SerializeField : Attribute { }

    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, RGBA4444 = 13 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public partial class Texture
    {
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>A texture keeps its pixels (rows from the bottom, as in Unity); Apply counts the uploads.</summary>
    public partial class Texture2D
    {
        private Color32[] pixels;

        /// <summary>
        /// The mipmap argument is ignored and no mip levels exist, whereas Unity builds a mip chain
        /// when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            this.format = format;
        }

        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;

        /// <summary>How often the pixels were uploaded (Apply).</summary>
        public int AppliedCount { get; private set; }

        private Color32[] Pixels
        {
            get
            {
                if (pixels == null || pixels.Length != width * height) pixels = new Color32[width * height];
                return pixels;
            }
        }

        public Color32[] GetPixels32() { return (Color32[])Pixels.Clone(); }

        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length != width * height) throw new ArgumentException("Texture2D.SetPixels32: size of data to be filled was larger than the texture");
            Array.Copy(colors, Pixels, colors.Length);
        }

        public Color[] GetPixels()
        {
            Color32[] p = Pixels;
            var result = new Color[p.Length];
            for (int i = 0; i < p.Length; i++) result[i] = p[i];
            return result;
        }

        public void SetPixels(Color[] colors) { SetPixels(0, 0, width, height, colors); }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (x < 0 || y < 0 || x + blockWidth > width || y + blockHeight > height || colors.Length < blockWidth * blockHeight)
                throw new ArgumentException("Texture2D.SetPixels: the block lies outside the texture");
            Color32[] p = Pixels;
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    p[x + i + (y + j) * width] = colors[i + j * blockWidth];
        }

        public Color GetPixel(int x, int y)
        {
            // Coordinates outside the texture are always clamped to the edge, whatever wrapMode
            // says; Unity repeats them under TextureWrapMode.Repeat. GetPixelBilinear reads
            // through here, so its samples at the border are clamped too.
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return Pixels[x + y * width];
        }

        public void SetPixel(int x, int y, Color color) { Pixels[x + y * width] = color; }

        /// <summary>The colour at normalised coordinates, bilinearly filtered between pixel centres.</summary>
        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * width - 0.5f, y = v * height - 0.5f;
            int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
            float fx = x - x0, fy = y - y0;
            Color bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            Color top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(bottom, top, fy);
        }

        public void Apply() { AppliedCount++; }
        public void Apply(bool updateMipmaps) { AppliedCount++; }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { AppliedCount++; }

        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            this.width = width;
            this.height = height;
            this.format = format;
            pixels = null;
            return true;
        }
    }

    public partial class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }

        /// <summary>
        /// Each call makes a new texture and ReleaseTemporary does nothing, whereas Unity hands out
        /// pooled textures and takes them back for reuse.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height) { return new RenderTexture(width, height, 0); }
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public partial class Shader : Object
    {
        private static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();

        /// <summary>The shader of that name; the stand-in knows every name that it is asked for.</summary>
        public static Shader Find(string name)
        {
            Shader s;
            // Unity returns null for a name it has no shader for; here any name gives a shader,
            // one object per name, and isSupported is always true.
            if (!known.TryGetValue(name, out s)) known[name] = s = new Shader { name = name };
            return s;
        }

        public bool isSupported { get { return true; } }
    }

    /// <summary>A material keeps its shader and the properties set on it; a property exists once it is set.</summary>
    public partial class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var p in source.properties) properties[p.Key] = p.Value;
        }

        public Shader shader { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        /// <summary>
        /// True only for a property set on this material, whereas in Unity it is true for each
        /// property the shader declares. Likewise, an unset float, colour or vector reads 0, clear
        /// or zero here instead of the shader's default value.
        /// </summary>
        public bool HasProperty(string propertyName) { return properties.ContainsKey(propertyName); }

        public Texture GetTexture(string propertyName) { object v; return properties.TryGetValue(propertyName, out v) ? v as Texture : null; }
        public void SetTexture(string propertyName, Texture value) { properties[propertyName] = value; }
        public float GetFloat(string propertyName) { object v; return properties.TryGetValue(propertyName, out v) && v is float ? (float)v : 0f; }
        public void SetFloat(string propertyName, float value) { properties[propertyName] = value; }
        public Color GetColor(string propertyName) { object v; return properties.TryGetValue(propertyName, out v) && v is Color ? (Color)v : Color.clear; }
        public void SetColor(string propertyName, Color value) { properties[propertyName] = value; }
        public Vector4 GetVector(string propertyName) { object v; return properties.TryGetValue(propertyName, out v) && v is Vector4 ? (Vector4)v : new Vector4(); }
        public void SetVector(string propertyName, Vector4 value) { properties[propertyName] = value; }
    }

    /// <summary>A mesh keeps its vertex arrays and bounds.</summary>
    public sealed partial class Mesh : Object
    {
        /// <summary>
        /// These arrays are kept and returned as given, so editing a returned array edits the mesh;
        /// Unity copies them on every get and set of these members.
        /// </summary>
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
        public Bounds bounds { get; set; }
        public int vertexCount { get { return vertices.Length; } }

        public void Clear()
        {
            vertices = new Vector3[0];
            normals = new Vector3[0];
            tangents = new Vector4[0];
            uv = new Vector2[0];
            colors32 = new Color32[0];
            triangles = new int[0];
            bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public sealed partial class MeshFilter : Component
    {
        private Mesh meshField;

        /// <summary>The object's own mesh (made on first use, as Unity instantiates it).</summary>
        public Mesh mesh
        {
            // Mesh and sharedMesh share one field here, so reading mesh returns the shared mesh
            // itself and a change reaches every filter that shares it. Unity copies a shared mesh
            // on the first read of mesh and names the copy after the mesh, not after the object.
            get { if (meshField == null) meshField = new Mesh { name = gameObject.name + " Instance" }; return meshField; }
            set { meshField = value; }
        }

        public Mesh sharedMesh { get { return meshField; } set { meshField = value; } }
    }

    public partial class Renderer : Component
    {
        private Material[] kept = new Material[0];

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get { return kept.Length > 0 ? kept[0] : null; }
            set { if (kept.Length == 0) kept = new Material[1]; kept[0] = value; }
        }

        /// <summary>
        /// Here material is the shared material itself and materials is a copy of the shared array
        /// with the same elements. Unity's material and materials give this renderer its own
        /// material copies, so here a change reaches every renderer that shares them.
        /// </summary>
        public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
        public Material[] sharedMaterials { get { return (Material[])kept.Clone(); } set { kept = (Material[])value.Clone(); } }
        public Material[] materials { get { return sharedMaterials; } set { sharedMaterials = value; } }
        /// <summary>
        /// Unity's isVisible is true when some camera renders the object; here it only needs the
        /// renderer enabled and its object active.
        /// </summary>
        public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
    }

    public partial class MeshRenderer : Renderer { }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    /// <summary>A camera keeps its settings; its frustum and viewport points are computed from its transform.</summary>
    public partial class Camera
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Color backgroundColor { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }

        /// <summary>The first enabled camera whose object is tagged MainCamera (named "Main Camera" here).</summary>
        public static Camera main
        {
            get
            {
                foreach (Component c in EngineLoop.AllComponents(typeof(Camera)))
                {
                    var cam = (Camera)c;
                    if (cam.enabled && cam.gameObject.activeInHierarchy && cam.gameObject.tag == "MainCamera") return cam;
                }
                return null;
            }
        }

        /// <summary>The point in viewport space: x and y from 0 to 1 over the view, z the depth in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float tan = (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
            if (Math.Abs(local.z) < 1e-6f) return new Vector3(0.5f, 0.5f, local.z);
            float x = local.x / (local.z * tan * aspect), y = local.y / (local.z * tan);
            return new Vector3(x * 0.5f + 0.5f, y * 0.5f + 0.5f, local.z);
        }

        public void Render() { RenderCount++; }

        /// <summary>How often Render was called.</summary>
        public int RenderCount { get; private set; }
    }

    public static partial class GeometryUtility
    {
        /// <summary>The six planes of the camera's view (left, right, bottom, top, near, far), normals pointing inwards.</summary>
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Transform t = camera.transform;
            Vector3 pos = t.position;
            Quaternion r = t.rotation;
            Vector3 fwd = r * Vector3.forward, right = r * Vector3.right, up = r * Vector3.up;
            float tanV = (float)Math.Tan(camera.fieldOfView * 0.5f * Math.PI / 180.0), tanH = tanV * camera.aspect;
            var planes = new Plane[6];
            planes[0] = Through(pos, (fwd * tanH + right).normalized);
            planes[1] = Through(pos, (fwd * tanH - right).normalized);
            planes[2] = Through(pos, (fwd * tanV + up).normalized);
            planes[3] = Through(pos, (fwd * tanV - up).normalized);
            planes[4] = Through(pos + fwd * camera.nearClipPlane, fwd);
            planes[5] = Through(pos + fwd * camera.farClipPlane, -fwd);
            return planes;
        }

        private static Plane Through(Vector3 point, Vector3 normal) { return new Plane(normal, -Vector3.Dot(normal.normalized, point)); }

        /// <summary>True unless the box lies wholly behind one of the planes.</summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (Plane p in planes)
            {
                Vector3 c = bounds.center, e = bounds.extents;
                float radius = e.x * Math.Abs(p.normal.x) + e.y * Math.Abs(p.normal.y) + e.z * Math.Abs(p.normal.z);
                if (p.GetDistanceToPoint(c) < -radius) return false;
            }
            return true;
        }
    }

    public enum LightType { Spot, Directional, Point }

    public sealed partial class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }

    public enum FogMode { Linear = 1, Exponential, ExponentialSquared }

    public sealed partial class RenderSettings : Object
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static Color ambientLight { get; set; }
        public static Material skybox { get; set; }
    }

    public sealed partial class LightmapData
    {
        public Texture2D lightmapFar { get; set; }
        public Texture2D lightmapNear { get; set; }
    }

    public sealed partial class LightmapSettings : Object
    {
        private static LightmapData[] lightmapsField = new LightmapData[0];

        public static LightmapData[] lightmaps { get { return (LightmapData[])lightmapsField.Clone(); } set { lightmapsField = (LightmapData[])value.Clone(); } }
    }

    public partial class Collider : Component
    {
        public bool isTrigger { get; set; }
    }

    public partial struct ContactPoint
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public Collider otherCollider { get; set; }
    }

    /// <summary>What OnCollisionEnter receives; the stand-in's physics makes none by itself, EngineLoop.Collide sends one.</summary>
    public partial class Collision
    {
        public Vector3 relativeVelocity { get; set; }
        public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
        public Collider collider { get; set; }
        public GameObject gameObject { get { return collider == null ? null : collider.gameObject; } }
    }

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public sealed partial class AudioClip : Object
    {
        public AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }

        public float length { get; private set; }
    }

    /// <summary>An audio source keeps its settings and plays nothing: Play starts the clip's time, which runs with the
    /// frames until the clip's length has passed (or forever when it loops).</summary>
    public sealed partial class AudioSource : Behaviour
    {
        private float startedAt = -1f;
        private float pausedTime = -1f;
        private float startOffset;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;

        /// <summary>How often Play was called.</summary>
        public int PlayCount { get; private set; }

        /// <summary>
        /// The clip's time runs with Time.time, so pitch is not applied and a timeScale of 0 holds
        /// it, whereas Unity's playback speed follows pitch and is not slowed by timeScale.
        /// Example: a clip of 4 s at pitch 2, played at Time.time 10, reports isPlaying here until
        /// 14, and in Unity until about 12.
        /// </summary>
        public float time
        {
            get
            {
                if (pausedTime >= 0f) return pausedTime;
                if (startedAt < 0f) return startOffset;
                float t = startOffset + Time.time - startedAt;
                return loop && clip != null && clip.length > 0f ? t % clip.length : t;
            }
            set
            {
                startOffset = value;
                if (startedAt >= 0f) startedAt = Time.time;
                if (pausedTime >= 0f) pausedTime = value;
            }
        }

        public bool isPlaying
        {
            get
            {
                if (startedAt < 0f || pausedTime >= 0f || clip == null) return false;
                return loop || startOffset + Time.time - startedAt < clip.length;
            }
        }

        public void Play()
        {
            PlayCount++;
            Debug.Log("AudioSource " + name + ": plays at volume " + volume.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture));
            if (pausedTime >= 0f) startOffset = pausedTime;  // resumes
            else if (startedAt >= 0f) startOffset = 0f;      // starts again from the beginning
            pausedTime = -1f;
            startedAt = Time.time;
        }

        public void Stop()
        {
            startedAt = -1f;
            pausedTime = -1f;
            startOffset = 0f;
        }

        public void Pause()
        {
            if (isPlaying) pausedTime = time;
        }
    }

    /// <summary>The legacy screen-space GUI element: base of GUIText and GUITexture.</summary>
    public partial class GUIElement : Behaviour
    {
    }

    /// <summary>A GUI texture keeps its texture, colour and pixel inset and draws nothing.</summary>
    public sealed partial class GUITexture : GUIElement
    {
        public Texture texture { get; set; }
        public Color color { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        public Rect pixelInset { get; set; }
    }

    /// <summary>A GUI text keeps its text and material and draws nothing.</summary>
    public sealed partial class GUIText : GUIElement
    {
        private Material materialField;

        public string text { get; set; } = "";
        public Material material { get { return materialField ?? (materialField = new Material(Shader.Find("GUI/Text Shader"))); } set { materialField = value; } }
        public Color color { get; set; } = Color.white;
    }

    /// <summary>A text mesh keeps its text and colour and draws nothing.</summary>
    public sealed partial class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }

    /// <summary>The legacy particle emitter: keeps its settings, emits nothing by itself.</summary>
    public partial class ParticleEmitter : Component
    {
        /// <summary>
        /// Emitted particles never expire here: particleCount only grows until ClearParticles,
        /// whereas Unity's particles die when their energy runs out.
        /// </summary>
        public bool emit { get; set; } = true;
        public float minEmission { get; set; }
        public float maxEmission { get; set; }
        public float minSize { get; set; }
        public float maxSize { get; set; }
        public Vector3 worldVelocity { get; set; }
        public Vector3 localVelocity { get; set; }
        public int particleCount { get; private set; }
        public bool enabled { get; set; } = true;

        /// <summary>Emits count particles at once (counted, nothing is drawn).</summary>
        public void Emit(int count) { particleCount += count; }
        public void ClearParticles() { particleCount = 0; }
    }

    public sealed partial class ParticleAnimator : Component
    {
        public Color[] colorAnimation { get; set; } = { Color.white, Color.white, Color.white, Color.white, Color.white };
    }

    public partial class Component
    {
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public GUIText guiText { get { return GetComponent<GUIText>(); } }
        public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }
        public Light light { get { return GetComponent<Light>(); } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

        public T[] GetComponents<T>() where T : Component { return gameObject.GetComponents<T>(); }
        public T[] GetComponentsInChildren<T>() where T : Component { return gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component { return gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInChildren<T>() where T : Component { return gameObject.GetComponentInChildren<T>(); }
    }

    public partial class GameObject
    {
        public string tag { get; set; } = "Untagged";
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }

        public T[] GetComponents<T>() where T : Component
        {
            var found = new List<T>();
            foreach (Component c in components) { var t = c as T; if (t != null) found.Add(t); }
            return found.ToArray();
        }

        /// <summary>The components of type T on this object and its descendants; inactive ones only when asked.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            var found = new List<T>();
            foreach (T c in GetComponentsInChildren<T>()) if (includeInactive || c.gameObject.activeInHierarchy) found.Add(c);
            return found.ToArray();
        }
    }

    public partial class Object
    {
        /// <summary>Destroys the object once the given seconds have passed.</summary>
        public static void Destroy(Object obj, float delay)
        {
            if (obj == null) return;
            EngineLoop.DestroyAt(obj, Time.time + delay);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj != null) obj.DestroyNow();
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) SceneFile.Kept.Add(go.transform.root.gameObject);
        }
    }


    public partial struct Vector2
    {
        public float sqrMagnitude { get { return x * x + y * y; } }
        public static float SqrMagnitude(Vector2 a) { return a.x * a.x + a.y * a.y; }
        public float SqrMagnitude() { return x * x + y * y; }
        public static float Dot(Vector2 a, Vector2 b) { return a.x * b.x + a.y * b.y; }
    }

    public partial struct Vector3
    {
        public void Normalize()
        {
            float m = magnitude;
            if (m > 1e-5f) { x /= m; y /= m; z /= m; }
            else { x = 0f; y = 0f; z = 0f; }
        }

        /// <summary>The angle in degrees between two vectors.</summary>
        public static float Angle(Vector3 from, Vector3 to)
        {
            float d = (float)Math.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
            if (d < 1e-15f) return 0f;
            return (float)(Math.Acos(Mathf.Clamp(Dot(from, to) / d, -1f, 1f)) * 180.0 / Math.PI);
        }

        public static Vector3 Reflect(Vector3 inDirection, Vector3 inNormal) { return -2f * Dot(inNormal, inDirection) * inNormal + inDirection; }
    }

    public partial struct Quaternion
    {
        public static bool operator ==(Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w > 0.999999f; }
        public static bool operator !=(Quaternion a, Quaternion b) { return !(a == b); }
        public override bool Equals(object other) { return other is Quaternion && this == (Quaternion)other; }
        public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode() << 2 ^ z.GetHashCode() >> 2 ^ w.GetHashCode() >> 1; }
    }

    public static partial class Time
    {
        /// <summary>The time of the last fixed step (the stand-in steps once a frame).</summary>
        public static float fixedTime { get { return time; } }
    }

    public static partial class Input
    {
        /// <summary>The key of that name ("q", "space", "escape", "f1"...) went down this frame.</summary>
        public static bool GetKeyDown(string name) { return GetKeyDown(KeyFromName(name)); }
        public static bool GetKey(string name) { return GetKey(KeyFromName(name)); }

        private static KeyCode KeyFromName(string name)
        {
            // Unity also accepts input names such as "up" for the up arrow; here any name that
            // matches no KeyCode member once its spaces are removed throws.
            if (name.Length == 1 && char.IsLetter(name[0])) return (KeyCode)char.ToLowerInvariant(name[0]);
            if (name.Length == 1 && char.IsDigit(name[0])) return KeyCode.Alpha0 + (name[0] - '0');
            KeyCode key;
            if (Enum.TryParse(name.Replace(" ", ""), true, out key)) return key;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }
    }

    public partial class Object
    {
        private static int nextInstanceId;
        private int instanceId;

        /// <summary>A number unique to this object for the run.</summary>
        public int GetInstanceID()
        {
            // An id is handed out on the first call, counting up from 1, so the order of calls
            // decides it; Unity's id exists from the moment the object is made.
            if (instanceId == 0) instanceId = ++nextInstanceId;
            return instanceId;
        }
    }

    public partial class GameObject
    {
        /// <summary>Marked static in the editor (baked lighting and batching); false for objects made at run time.</summary>
        public bool isStatic { get; set; }

        /// <summary>A new object with the primitive's mesh filter, renderer and collider.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshRenderer>();
            // The base Collider is added together with an empty mesh, so the primitive's bounds
            // here are a point at the object's position. Unity adds the shape's own collider (a
            // BoxCollider for a cube, a SphereCollider for a sphere) and its real mesh.
            go.AddComponent<Collider>();
            return go;
        }

        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    /// <summary>A rigid body keeps its settings and the forces added to it; the stand-in's physics moves nothing.</summary>
    public sealed partial class Rigidbody : Component
    {
        public bool useGravity { get; set; } = true;
        public Vector3 velocity { get; set; }

        /// <summary>The sum of the forces added in the body's own frame.</summary>
        public Vector3 RelativeForce { get; private set; }

        public void AddRelativeForce(float x, float y, float z) { RelativeForce = RelativeForce + new Vector3(x, y, z); }
    }

    public partial class Renderer
    {
        public int lightmapIndex { get; set; } = -1;
        public Vector4 lightmapTilingOffset { get; set; } = new Vector4(1f, 1f, 0f, 0f);
        public bool castShadows { get; set; } = true;
        public bool receiveShadows { get; set; } = true;

        /// <summary>The world box of the mesh that the object's MeshFilter holds (a point at the object's position without one).</summary>
        public Bounds bounds
        {
            // A SkinnedMeshRenderer keeps its mesh in sharedMesh, not in a MeshFilter, so its
            // bounds here are a point unless the object also has a filter; Unity's bounds follow
            // the skinned mesh.
            get { return MeshWorldBounds(); }
        }
    }

    public partial class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    public partial class LODGroup : Component
    {
        public bool enabled { get; set; } = true;
    }

    public partial class Collision
    {
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public partial class ParticleEmitter
    {
        /// <summary>Emits one particle (counted, nothing is drawn).</summary>
        public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color) { particleCount++; }
    }

    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 4, NotEditable = 8, HideAndDontSave = 13 }

    public partial class Object
    {
        public HideFlags hideFlags { get; set; }
    }

    public partial class RenderTexture
    {
        /// <summary>How often a restore of the texture's contents was announced (a mobile GPU hint).</summary>
        public int RestoresExpected { get; private set; }

        public void MarkRestoreExpected() { RestoresExpected++; }

        /// <summary>The texture last blitted into this one.</summary>
        public Texture BlitSource { get; internal set; }
    }

    /// <summary>Draws nothing: a blit records its source on the destination (null: the screen, Graphics.ScreenSource).</summary>
    public static partial class Graphics
    {
        public static Texture ScreenSource { get; private set; }

        public static void Blit(Texture source, RenderTexture dest)
        {
            if (dest == null) ScreenSource = source;
            else dest.BlitSource = source;
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            // The material is ignored and nothing is drawn, whereas Unity renders the source
            // through the material's shader.
            Blit(source, dest);
        }
    }

    public static partial class EngineLoop
    {
        /// <summary>Each enabled camera renders: OnPreRender, then OnPostRender, to the behaviours on its object.</summary>
        internal static void RenderCameras()
        {
            foreach (Component c in AllComponents(typeof(Camera)))
            {
                var cam = (Camera)c;
                if (!cam.enabled || !cam.gameObject.activeInHierarchy) continue;
                foreach (Component b in cam.gameObject.components.ToArray())
                {
                    var mb = b as MonoBehaviour;
                    if (mb != null && mb.awake && mb.started && mb.enabled && !mb.destroyed) mb.Call("OnPreRender");
                }
                cam.Render();
                foreach (Component b in cam.gameObject.components.ToArray())
                {
                    var mb = b as MonoBehaviour;
                    if (mb != null && mb.awake && mb.started && mb.enabled && !mb.destroyed) mb.Call("OnPostRender");
                }
            }
        }
    }

    public partial struct Quaternion
    {
        /// <summary>The rotation by angle degrees around axis.</summary>
        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            Vector3 n = axis.normalized;
            double half = angle * Math.PI / 360.0;
            float sin = (float)Math.Sin(half);
            return new Quaternion(n.x * sin, n.y * sin, n.z * sin, (float)Math.Cos(half));
        }

        /// <summary>The shortest rotation that turns fromDirection to toDirection.</summary>
        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            Vector3 f = fromDirection.normalized, t = toDirection.normalized;
            float dot = Vector3.Dot(f, t);
            if (dot < -0.999999f)
            {
                Vector3 axis = Vector3.Cross(Vector3.right, f);
                if (axis.sqrMagnitude < 1e-6f) axis = Vector3.Cross(Vector3.up, f);
                return AngleAxis(180f, axis);
            }
            Vector3 c = Vector3.Cross(f, t);
            var q = new Quaternion(c.x, c.y, c.z, 1f + dot);
            float len = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / len, q.y / len, q.z / len, q.w / len);
        }

        /// <summary>The rotation as Euler angles in degrees (Unity's Z, X, Y order), each from 0 to 360.</summary>
        public Vector3 eulerAngles
        {
            get
            {
                float sinX = 2f * (w * x - y * z);
                float ex = Math.Abs(sinX) >= 1f ? (float)(Math.Sign(sinX) * Math.PI / 2) : (float)Math.Asin(sinX);
                float ey = (float)Math.Atan2(2f * (w * y + x * z), 1f - 2f * (x * x + y * y));
                float ez = (float)Math.Atan2(2f * (w * z + x * y), 1f - 2f * (x * x + z * z));
                return new Vector3(Degrees(ex), Degrees(ey), Degrees(ez));
            }
            set { this = Euler(value); }
        }

        private static float Degrees(float radians)
        {
            float d = (float)(radians * 180.0 / Math.PI);
            return d < 0f ? d + 360f : d;
        }
    }

    public partial struct Ray
    {
        private Vector3 directionField;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            directionField = direction.normalized;
        }

        public Vector3 origin { get; set; }
        public Vector3 direction { get { return directionField; } set { directionField = value.normalized; } }
        public Vector3 GetPoint(float distance) { return origin + directionField * distance; }
    }

    public partial struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
    }

    public partial class Component
    {
        /// <summary>The world box of the mesh that the object's MeshFilter holds (a point at the object's position without one).</summary>
        internal Bounds MeshWorldBounds()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            Mesh mesh = filter == null ? null : filter.sharedMesh;
            if (mesh == null || mesh.vertices.Length == 0) return new Bounds(transform.position, Vector3.zero);
            var b = new Bounds(transform.TransformPoint(mesh.vertices[0]), Vector3.zero);
            foreach (Vector3 v in mesh.vertices) b.Encapsulate(transform.TransformPoint(v));
            return b;
        }
    }

    public partial class Collider
    {
        /// <summary>The collider's world box: that of the mesh of the object's MeshFilter.</summary>
        public Bounds bounds
        {
            // Every collider type uses the box of the MeshFilter's mesh here, so a BoxCollider's
            // center and size or a sphere's radius play no part, and Raycast tests that box. Unity
            // uses the collider's own shape.
            get { return MeshWorldBounds(); }
        }

        /// <summary>Casts the ray against the collider's box; true with the nearest hit within maxDistance.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            Bounds b = bounds;
            Vector3 lo = b.min, hi = b.max, o = ray.origin, d = ray.direction;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                float loi = i == 0 ? lo.x : i == 1 ? lo.y : lo.z, hii = i == 0 ? hi.x : i == 1 ? hi.y : hi.z;
                if (Math.Abs(di) < 1e-9f)
                {
                    if (oi < loi || oi > hii) return false;
                    continue;
                }
                float t1 = (loi - oi) / di, t2 = (hii - oi) / di;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
                if (t1 > near) { near = t1; axis = i; }
                if (t2 < far) far = t2;
                if (near > far) return false;
            }
            if (near < 0f || near > maxDistance || axis < 0) return false;
            float sign = (axis == 0 ? d.x : axis == 1 ? d.y : d.z) > 0f ? -1f : 1f;
            hitInfo.point = ray.GetPoint(near);
            hitInfo.normal = axis == 0 ? new Vector3(sign, 0f, 0f) : axis == 1 ? new Vector3(0f, sign, 0f) : new Vector3(0f, 0f, sign);
            hitInfo.distance = near;
            hitInfo.collider = this;
            return true;
        }
    }

    public partial class GameObject
    {
        /// <summary>As Unity does, adds the components that the type's RequireComponent attributes name and the object lacks.</summary>
        private void AddRequired(Type type)
        {
            foreach (RequireComponentAttribute r in type.GetCustomAttributes(typeof(RequireComponentAttribute), true))
            {
                // Only the first type named by each attribute is added here; Unity also adds the
                // second and third types that a RequireComponent can name.
                if (r.m_Type0 != null && GetComponent(r.m_Type0) == null && !r.m_Type0.IsAbstract) AddComponent(r.m_Type0);
            }
        }
    }

    public static partial class EngineLoop
    {
        /// <summary>Records each enabled GUI text as a draw call, at its object's viewport position (x, y from the bottom left).</summary>
        internal static void DrawGuiTexts()
        {
            foreach (Component c in AllComponents(typeof(GUIText)))
            {
                var t = (GUIText)c;
                if (!t.enabled || !t.gameObject.activeInHierarchy) continue;
                Vector3 p = t.transform.position;
                GUI.draws.Add(new GuiDraw { Kind = "GUIText", Position = new Rect(p.x * Screen.width, (1f - p.y) * Screen.height, 0f, 0f), Text = t.text });
            }
        }
    }

    public static partial class EngineLoop
    {
        private static readonly List<GameObject> sceneObjects = new List<GameObject>();
        private static readonly List<KeyValuePair<float, Object>> timedDestroys = new List<KeyValuePair<float, Object>>();

        internal static void AddToScene(GameObject o) { sceneObjects.Add(o); }
        internal static void RemoveFromScene(GameObject o) { sceneObjects.Remove(o); }

        /// <summary>Every live component of the given type in the scene.</summary>
        internal static List<Component> AllComponents(Type type)
        {
            var found = new List<Component>();
            foreach (GameObject o in sceneObjects.ToArray())
                foreach (Component c in o.components)
                    if (type.IsInstanceOfType(c) && !(c is MonoBehaviour && ((MonoBehaviour)c).destroyed)) found.Add(c);
            return found;
        }

        internal static void DestroyAt(Object obj, float time) { timedDestroys.Add(new KeyValuePair<float, Object>(time, obj)); }

        /// <summary>Destroys the objects whose delay has passed; RunFrame calls it before the destroys of the frame.</summary>
        internal static void DestroyDue()
        {
            foreach (var p in timedDestroys.ToArray())
            {
                if (p.Key > Time.time) continue;
                timedDestroys.Remove(p);
                DestroyLater(p.Value);
            }
        }

        internal static void ResetScene()
        {
            sceneObjects.Clear();
            timedDestroys.Clear();
        }

        /// <summary>Sends OnCollisionEnter to the behaviours of the object, as the engine's physics does on a contact.</summary>
        public static void Collide(GameObject target, Collision collision)
        {
            foreach (Component c in target.components.ToArray())
            {
                var b = c as MonoBehaviour;
                // Unity also sends collision messages to disabled behaviours; here a disabled one
                // is skipped.
                if (b == null || b.destroyed || !b.enabled || !target.activeInHierarchy) continue;
                // Only an OnCollisionEnter that takes a Collision is found here; Unity also calls
                // one declared without the parameter.
                System.Reflection.MethodInfo m = b.GetType().GetMethod("OnCollisionEnter",
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic,
                    null, new[] { typeof(Collision) }, null);
                if (m == null) continue;
                try
                {
                    m.Invoke(b, new object[] { collision });
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
            }
        }
    }
}

namespace UnityEngine
{
    public partial class WWW
    {
        /// <summary>Decodes a URL-encoded string (%XX escapes, '+' as a space), as the tracking pixel reads the page's query.</summary>
        public static string UnEscapeURL(string s) { return System.Uri.UnescapeDataString((s ?? "").Replace('+', ' ')); }
    }
}
