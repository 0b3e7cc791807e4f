// Stand-in for the engine's rendering, animation, particles and lights: data holders only; nothing
// is drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        MaterialPropertyBlock _block = new();

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool forceRenderingOff { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public Material sharedMaterial { get => m_Materials.Length > 0 ? m_Materials[0] : null; set => m_Materials = new[] { value }; }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = (Material[])value.Clone(); }
        public void GetPropertyBlock(MaterialPropertyBlock b) => b.CopyFrom(_block);
        public void SetPropertyBlock(MaterialPropertyBlock b) { _block = new MaterialPropertyBlock(); _block.CopyFrom(b); }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> _weights = new();
        public Mesh sharedMesh { get; set; }
        public void SetBlendShapeWeight(int index, float weight) => _weights[index] = weight;
    }

    public class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
    }

    public class Mesh : Object
    {
        public List<string> blendShapes = new();
        public int subMeshCount { get; set; } = 1;
        public int GetBlendShapeIndex(string name) => blendShapes.IndexOf(name);
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> _colors = new();
        readonly Dictionary<string, float> _floats = new();
        readonly HashSet<string> _keywords = new();

        /// <summary>
        /// The shader argument is ignored, whereas Unity keeps it as the material's shader.
        /// </summary>
        public Material(Shader shader) { }
        public Material(Material source)
        {
            name = source.name;
            foreach (var kv in source._colors) _colors[kv.Key] = kv.Value;
            foreach (var kv in source._floats) _floats[kv.Key] = kv.Value;
            _keywords.UnionWith(source._keywords);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Color GetColor(string n) => _colors.TryGetValue(n, out var c) ? c : Color.white;
        public void SetColor(string n, Color c) => _colors[n] = c;
        public void SetFloat(string n, float f) => _floats[n] = f;
        public void DisableKeyword(string k) => _keywords.Remove(k);
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<int, Color> _colors = new();
        readonly Dictionary<int, float> _floats = new();
        public void SetColor(int id, Color c) => _colors[id] = c;
        public void SetFloat(int id, float f) => _floats[id] = f;
        public void Clear() { _colors.Clear(); _floats.Clear(); }
        internal void CopyFrom(MaterialPropertyBlock b)
        {
            Clear();
            foreach (var kv in b._colors) _colors[kv.Key] = kv.Value;
            foreach (var kv in b._floats) _floats[kv.Key] = kv.Value;
        }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> _ids = new();
        public static int PropertyToID(string name)
        {
            if (!_ids.TryGetValue(name, out var id)) _ids[name] = id = _ids.Count + 1;
            return id;
        }
        /// <summary>
        /// Always returns a new shader with that name, unlike Unity, which returns null when no
        /// shader of that name is found.
        /// </summary>
        public static Shader Find(string name) => new() { name = name };
    }

    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { RGBA32 = 4 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        Color[] _pixels;
        public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = true)
        { this.width = width; this.height = height; _pixels = new Color[width * height]; }
        public void SetPixels(Color[] colors) => _pixels = (Color[])colors.Clone();
        /// <summary>
        /// Does nothing here; in Unity it uploads the set pixels to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public enum SpriteMeshType { FullRect, Tight }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }
        /// <summary>The 9-slice edges: left, bottom, right, top, in pixels.</summary>
        public Vector4 border { get; private set; }
        /// <summary>
        /// The pivot is not stored here, while Unity's sprite keeps it in pivot; the longer
        /// overload below also drops extrude and meshType.
        /// </summary>
        public static Sprite Create(Texture2D t, Rect r, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new() { texture = t, rect = r, pixelsPerUnit = pixelsPerUnit };
        public static Sprite Create(Texture2D t, Rect r, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) =>
            new() { texture = t, rect = r, pixelsPerUnit = pixelsPerUnit, border = border };
    }

    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 extents => size * 0.5f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
        public bool Contains(Vector3 p) =>
            p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z;
        public Vector3 ClosestPoint(Vector3 p) => Vector3.Max(min, Vector3.Min(max, p));
    }

    public enum HumanBodyBones { Hips = 0, Spine = 7, Chest = 8, Head = 10, RightUpperArm = 14, RightLowerArm = 16, RightHand = 18 }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, float> _floats = new();
        readonly Dictionary<HumanBodyBones, Transform> _bones = new();
        public bool isHuman => _bones.Count > 0;
        /// <summary>
        /// Uses string.GetHashCode, which on .NET Core can differ from run to run, unlike Unity's
        /// fixed hash of the name.
        /// </summary>
        public static int StringToHash(string name) => name.GetHashCode();
        public void SetFloat(int id, float value) => _floats[id] = value;
        public void SetFloat(int id, float value, float dampTime, float deltaTime) =>
            _floats[id] = dampTime <= 0f ? value : Mathf.Lerp(GetFloat(id), value, deltaTime / dampTime);
        public float GetFloat(int id) => _floats.TryGetValue(id, out var f) ? f : 0f;
        public Transform GetBoneTransform(HumanBodyBones bone) => _bones.TryGetValue(bone, out var t) ? t : null;
        /// <summary>Maps a bone to a transform (the host's part, standing in for an avatar asset).</summary>
        public void SetBone(HumanBodyBones bone, Transform t) => _bones[bone] = t;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Returns the first Camera found, whatever its tag, unlike Unity, which picks an enabled
        /// camera tagged MainCamera.
        /// </summary>
        public static Camera main => FindFirstObjectByType<Camera>();
        public float fieldOfView { get; set; } = 60f;
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 a, Vector3 b) { }
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; }
        public static AmbientMode ambientMode { get; set; }
        public static SphericalHarmonicsL2 ambientProbe { get; set; }
    }

    public enum ShadowQuality { Disable, HardOnly, All }

    public static class QualitySettings
    {
        static int _level;
        public static int vSyncCount { get; set; }
        public static int antiAliasing { get; set; }
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static float shadowDistance { get; set; } = 150f;
        public static int GetQualityLevel() => _level;
        /// <summary>
        /// Only stores the index; Unity also applies that level's settings, such as vSyncCount and
        /// shadows.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => _level = index;
    }

    /// <summary>Dynamic resolution: the render buffers' share of the screen size.</summary>
    public static class ScalableBufferManager
    {
        public static float widthScaleFactor { get; private set; } = 1f;
        public static float heightScaleFactor { get; private set; } = 1f;
        public static void ResizeBuffers(float widthScale, float heightScale) { widthScaleFactor = widthScale; heightScaleFactor = heightScale; }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum AmbientMode { Skybox, Trilight, Flat = 3, Custom = 4 }

    public struct SphericalHarmonicsL2
    {
        public Color Ambient { get; private set; }
        public void AddAmbientLight(Color c) => Ambient += c;
    }
}
