// Stand-in for the Unity engine: meshes, textures, materials, renderers, camera, lights and render settings.
// Nothing is drawn: each object holds its data so code and tests can read it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, BGRA32 = 14 }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum LightType { Spot, Directional, Point, Area, Rectangle = 3, Disc = 4 }
    public enum LightShadows { None, Hard, Soft }
    public enum FogMode { Linear = 1, Exponential, ExponentialSquared }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextAlignment { Left, Center, Right }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class Shader : Object
    {
        static readonly Dictionary<string, string[]> BuiltIn = new Dictionary<string, string[]>
        {
            { "Standard", new[] { "_Color", "_MainTex", "_Glossiness", "_Metallic", "_BumpMap", "_BumpScale", "_EmissionColor", "_Cutoff", "_OcclusionMap", "_Mode" } },
            { "Unlit/Color", new[] { "_Color" } },
            { "Unlit/Texture", new[] { "_MainTex" } },
            { "Unlit/Transparent", new[] { "_MainTex" } },
            { "Sprites/Default", new[] { "_MainTex", "_Color" } },
            { "UI/Default", new[] { "_MainTex", "_Color" } },
            { "GUI/Text Shader", new[] { "_MainTex", "_Color" } },
            { "Legacy Shaders/Diffuse", new[] { "_Color", "_MainTex" } },
            { "Skybox/Panoramic", new[] { "_Tex", "_Exposure", "_Tint", "_Rotation" } },
            { "Skybox/6 Sided", new[] { "_Tint", "_Exposure", "_Rotation", "_FrontTex", "_BackTex", "_LeftTex", "_RightTex", "_UpTex", "_DownTex" } },
            { "Skybox/Procedural", new[] { "_SunSize", "_AtmosphereThickness", "_SkyTint", "_GroundColor", "_Exposure" } },
            { "TextMeshPro/Distance Field", new[] { "_FaceColor", "_OutlineColor", "_OutlineWidth", "_MainTex", "_FaceDilate", "_UnderlayColor" } },
            { "TextMeshPro/Mobile/Distance Field", new[] { "_FaceColor", "_OutlineColor", "_OutlineWidth", "_MainTex", "_FaceDilate", "_UnderlayColor" } },
        };
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        internal string[] properties = new string[0];

        /// <summary>
        /// Only names listed in BuiltIn are found, and repeated lookups share one cached Shader;
        /// any other name gives null, even where Unity would find a shader from the project.
        /// </summary>
        public static Shader Find(string name)
        {
            if (name == null || !BuiltIn.TryGetValue(name, out var props)) return null;
            if (!found.TryGetValue(name, out var s) || s == null) found[name] = s = new Shader { name = name, properties = props };
            return s;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        public Material(Shader shader) { this.shader = shader; name = ""; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name; renderQueue = source.renderQueue;
            foreach (var kv in source.values) values[kv.Key] = kv.Value;
            foreach (var k in source.keywords) keywords.Add(k);
        }
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        /// <summary>
        /// A name also counts once it has been set on this material, even if the shader lacks it;
        /// Unity's HasProperty asks only the shader.
        /// </summary>
        public bool HasProperty(string nameID) { return values.ContainsKey(nameID) || (shader != null && shader.properties.Contains(nameID)); }
        T Get<T>(string key, T fallback) { return values.TryGetValue(key, out var v) && v is T t ? t : fallback; }
        public void SetColor(string nameID, Color value) { values[nameID] = value; }
        /// <summary>
        /// An unset color gives white for _Color and clear otherwise, not the default declared by
        /// the shader as in Unity.
        /// </summary>
        public Color GetColor(string nameID) { return Get(nameID, nameID == "_Color" ? Color.white : Color.clear); }
        public void SetFloat(string nameID, float value) { values[nameID] = value; }
        public void SetTexture(string nameID, Texture value) { values[nameID] = value; }
        public Texture GetTexture(string nameID) { return Get<Texture>(nameID, null); }
        public void SetTextureScale(string nameID, Vector2 value) { values[nameID + "_ST_scale"] = value; }
        public Vector2 GetTextureScale(string nameID) { return Get(nameID + "_ST_scale", Vector2.one); }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }
        internal override Object ShallowCopy() { return new Material(this); }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
        public int mipmapCount { get; protected set; } = 1;
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public TextureFormat format { get; private set; }
        public int appliedCount { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width; this.height = height; format = textureFormat;
            mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) : 1;
            pixels = Enumerable.Repeat(new Color(0.804f, 0.804f, 0.804f, 1f), width * height).ToArray();
        }

        public void SetPixels(Color[] colors) { if (colors.Length != pixels.Length) throw new ArgumentException("Texture2D.SetPixels: size of data to be filled was larger than the size of data available"); Array.Copy(colors, pixels, pixels.Length); }
        public Color[] GetPixels() { return (Color[])pixels.Clone(); }
        /// <summary>
        /// Apply only counts calls: mipmaps are not rebuilt and makeNoLongerReadable is ignored, so
        /// GetPixels keeps working where Unity would throw.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { appliedCount++; }
        public bool Reinitialize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; return true; }

        /// <summary>Reads a PNG's size from its header; the pixels stay blank (nothing is drawn here).</summary>
        public bool LoadImage(byte[] data) { return LoadImage(data, false); }
        /// <summary>
        /// Only PNG is recognised, with the size read big-endian from bytes 16 to 23 and every
        /// pixel set to white; Unity decodes the real pixels and also accepts JPG, which gives
        /// false here. markNonReadable is ignored.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != 0x50 || data[2] != 0x4E || data[3] != 0x47) return false;
            int w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            int h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            Reinitialize(w, h);
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Color.white;
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
        public Vector4 lightmapScaleOffset;
        public Vector4 realtimeLightmapScaleOffset;
    }

    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        Vector3[] norms = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        Color[] cols = new Color[0];
        List<int[]> subMeshes = new List<int[]> { new int[0] };

        public Mesh() { name = ""; }
        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public Bounds bounds { get; set; }
        public Vector3[] vertices
        {
            get { return (Vector3[])verts.Clone(); }
            set
            {
                if (indexFormat == IndexFormat.UInt16 && value.Length > 65535) { Debug.LogError("Mesh.vertices is too large. A mesh may not have more than 65000 vertices."); return; }
                verts = (Vector3[])value.Clone();
            }
        }
        /// <summary>
        /// normals and uv accept arrays of any length; Unity rejects a length that differs from the
        /// vertex count.
        /// </summary>
        public Vector3[] normals { get { return (Vector3[])norms.Clone(); } set { norms = (Vector3[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])uvs.Clone(); } set { uvs = (Vector2[])value.Clone(); } }
        public int[] triangles
        {
            get { return subMeshes.SelectMany(s => s).ToArray(); }
            set
            {
                // Indices are only range-checked; a count that is not a multiple of three is
                // accepted, while Unity logs an error and keeps the old triangles.
                if (value.Any(i => i < 0 || i >= verts.Length)) { Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices."); return; }
                subMeshes = new List<int[]> { (int[])value.Clone() };
                RecalculateBounds();
            }
        }
        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (var v in verts) b.Encapsulate(v);
            bounds = b;
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            var tris = triangles;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                var f = Vector3.Cross(verts[tris[i + 1]] - verts[tris[i]], verts[tris[i + 2]] - verts[tris[i]]);
                n[tris[i]] += f; n[tris[i + 1]] += f; n[tris[i + 2]] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            norms = n;
        }
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices) { CombineMeshes(combine, mergeSubMeshes, useMatrices, false); }
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices, bool hasLightmapData)
        {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var u = new List<Vector2>(); var c = new List<Color>();
            var subs = new List<int[]>();
            var merged = new List<int>();
            foreach (var ci in combine)
            {
                if (ci.mesh == null) continue;
                var m = ci.mesh;
                int offset = v.Count;
                var mv = m.verts; var mn = m.norms;
                for (int i = 0; i < mv.Length; i++)
                {
                    v.Add(useMatrices ? ci.transform.MultiplyPoint3x4(mv[i]) : mv[i]);
                    if (mn.Length == mv.Length) n.Add(useMatrices ? ci.transform.MultiplyVector(mn[i]).normalized : mn[i]);
                }
                if (m.uvs.Length == mv.Length) u.AddRange(m.uvs);
                if (m.cols.Length == mv.Length) c.AddRange(m.cols);
                var tris = m.subMeshes[Math.Min(ci.subMeshIndex, m.subMeshes.Count - 1)].Select(i => i + offset).ToArray();
                if (mergeSubMeshes) merged.AddRange(tris); else subs.Add(tris);
            }
            if (indexFormat == IndexFormat.UInt16 && v.Count > 65535) { Debug.LogError("Mesh.CombineMeshes: too many vertices for a 16-bit index buffer."); return; }
            verts = v.ToArray();
            norms = n.Count == v.Count ? n.ToArray() : new Vector3[0];
            uvs = u.Count == v.Count ? u.ToArray() : new Vector2[0];
            cols = c.Count == v.Count ? c.ToArray() : new Color[0];
            subMeshes = mergeSubMeshes ? new List<int[]> { merged.ToArray() } : (subs.Count > 0 ? subs : new List<int[]> { new int[0] });
            RecalculateBounds();
        }

        internal static Mesh Box()
        {
            var m = new Mesh { name = "Cube" };
            var v = new List<Vector3>(); var t = new List<int>();
            Vector3[] dirs = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            foreach (var d in dirs)
            {
                var a = new Vector3(d.y, d.z, d.x); var b = Vector3.Cross(d, a);
                int o = v.Count;
                v.Add((d - a - b) * 0.5f); v.Add((d - a + b) * 0.5f); v.Add((d + a + b) * 0.5f); v.Add((d + a - b) * 0.5f);
                t.AddRange(new[] { o, o + 1, o + 2, o, o + 2, o + 3 });
            }
            m.vertices = v.ToArray(); m.triangles = t.ToArray(); m.RecalculateNormals();
            return m;
        }

        /// <summary>
        /// Sides and caps share the same 40 ring vertices, so normals blend at the rims and there
        /// are no UVs, unlike Unity's cylinder with separate caps.
        /// </summary>
        internal static Mesh Cylinder(float halfHeight)
        {
            var m = new Mesh { name = "Cylinder" };
            var v = new List<Vector3>(); var t = new List<int>();
            const int seg = 20;
            for (int i = 0; i < seg; i++)
            {
                float a = i * Mathf.PI * 2f / seg;
                v.Add(new Vector3(Mathf.Cos(a) * 0.5f, -halfHeight, Mathf.Sin(a) * 0.5f));
                v.Add(new Vector3(Mathf.Cos(a) * 0.5f, halfHeight, Mathf.Sin(a) * 0.5f));
            }
            for (int i = 0; i < seg; i++)
            {
                int a = i * 2, b = ((i + 1) % seg) * 2;
                t.AddRange(new[] { a, a + 1, b + 1, a, b + 1, b });
                if (i > 0 && i < seg - 1) { t.AddRange(new[] { 1, b + 1, a + 1 }); t.AddRange(new[] { 0, a, b }); }
            }
            m.vertices = v.ToArray(); m.triangles = t.ToArray(); m.RecalculateNormals();
            return m;
        }
    }

    public class MeshFilter : Component
    {
        Mesh shared;
        public Mesh sharedMesh { get { return shared; } set { shared = value; } }
    }

    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        bool instanced;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public Material sharedMaterial { get { return mats.Length > 0 ? mats[0] : null; } set { if (mats.Length == 0) mats = new Material[1]; else mats = (Material[])mats.Clone(); mats[0] = value; instanced = false; } }
        public Material[] sharedMaterials { get { return (Material[])mats.Clone(); } set { mats = (Material[])value.Clone(); instanced = false; } }
        public Material material
        {
            get { Instance(); return sharedMaterial; }
            set { sharedMaterial = value; instanced = true; }
        }
        void Instance()
        {
            if (instanced) return;
            instanced = true;
            mats = mats.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
        }
        internal override void ResetForClone() { mats = (Material[])mats.Clone(); instanced = false; }

        /// <summary>World-space box around what this renderer would draw.</summary>
        public virtual Bounds bounds { get { return transform.TransformBounds(LocalBounds()); } }
        internal virtual Bounds LocalBounds()
        {
            var mf = GetComponent<MeshFilter>();
            return mf != null && mf.sharedMesh != null ? mf.sharedMesh.bounds : default;
        }
    }

    public class MeshRenderer : Renderer
    {
        /// <summary>A TextMesh's renderer with no mesh of its own measures the text.</summary>
        internal override Bounds LocalBounds()
        {
            var mf = GetComponent<MeshFilter>(); var tm = GetComponent<TextMesh>();
            return tm != null && (mf == null || mf.sharedMesh == null) ? tm.LocalTextBounds() : base.LocalBounds();
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        internal override Bounds LocalBounds() { return sharedMesh != null ? sharedMesh.bounds : default; }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public int numCapVertices { get; set; }
        public int positionCount { get { return points.Length; } set { Array.Resize(ref points, Math.Max(0, value)); } }
        public void SetPosition(int index, Vector3 position) { points[index] = position; }
        internal override void ResetForClone() { base.ResetForClone(); points = (Vector3[])points.Clone(); }
        /// <summary>
        /// The box encloses only the points, ignoring width; Unity's line bounds also take in the
        /// width.
        /// </summary>
        public override Bounds bounds
        {
            get
            {
                if (points.Length == 0) return default;
                var pts = useWorldSpace ? points : points.Select(p => transform.TransformPoint(p)).ToArray();
                var b = new Bounds(pts[0], Vector3.zero);
                foreach (var p in pts) b.Encapsulate(p);
                return b;
            }
        }
    }

    public sealed class Font : Object
    {
        public static event Action<Font> textureRebuilt;
        public Material material { get; set; }
        public int fontSize { get; set; } = 16;
        public Font() { }
        public Font(string name) { this.name = name; }
        internal static Font Builtin(string name)
        {
            var atlas = new Texture2D(256, 256, TextureFormat.Alpha8, false) { name = "Font Texture" };
            return new Font(name) { material = new Material(Shader.Find("GUI/Text Shader")) { name = "Font Material", mainTexture = atlas } };
        }
        /// <summary>Makes every requested character available; the atlas is rebuilt when new ones come.</summary>
        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal)
        {
            bool grew = false;
            foreach (var ch in characters) grew |= known.Add(ch);
            if (grew && known.Count > 1) { material.mainTexture = new Texture2D(256, 256, TextureFormat.Alpha8, false) { name = "Font Texture" }; textureRebuilt?.Invoke(this); }
        }
        readonly HashSet<char> known = new HashSet<char>();
    }

    [RequireComponent(typeof(MeshRenderer))]
    public sealed class TextMesh : Component
    {
        string value = "";
        public string text { get { return value; } set { this.value = value ?? ""; font?.RequestCharactersInTexture(this.value); } }
        public Color color { get; set; } = Color.white;
        public float characterSize { get; set; } = 1f;
        public int fontSize { get; set; }
        public float lineSpacing { get; set; } = 1f;
        public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;
        public TextAlignment alignment { get; set; }
        public Font font { get; set; }
        internal override void OnAttached() { MeshRendererBounds(); }
        void MeshRendererBounds() { }

        /// <summary>Size of the text block in local units: each glyph half an em wide, lines one em high.</summary>
        internal Bounds LocalTextBounds()
        {
            if (value.Length == 0 || font == null) return default;
            var lines = value.Split('\n');
            float em = (fontSize > 0 ? fontSize : font.fontSize) * characterSize * 0.1f;
            var size = new Vector3(lines.Max(l => l.Length) * em * 0.5f, lines.Length * em * lineSpacing, 0f);
            return new Bounds(Vector3.zero, size);
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public bool allowHDR { get; set; }

        public static Camera main { get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera")); } }
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Color fogColor { get; set; } = Color.gray;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static AmbientMode ambientMode { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static float ambientIntensity { get; set; } = 1f;
        public static Material skybox { get; set; }
    }

    public static class QualitySettings
    {
        public static float shadowDistance { get; set; } = 150f;
    }

    public static class GL
    {
        public static bool wireframe { get; set; }
    }

    public static partial class Resources
    {
        static readonly Dictionary<string, Object> builtins = new Dictionary<string, Object>();
        /// <summary>
        /// Only Arial.ttf as a Font and Cube.fbx as a Mesh resolve; other paths give null, though
        /// Unity also ships meshes such as Sphere.fbx.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            if (!builtins.TryGetValue(path, out var o) || o == null)
            {
                if (typeof(T) == typeof(Font) && path == "Arial.ttf") o = Font.Builtin("Arial");
                else if (typeof(T) == typeof(Mesh) && path == "Cube.fbx") o = Mesh.Box();
                else return null;
                builtins[path] = o;
            }
            return o as T;
        }
    }

    public partial class GameObject
    {
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            // Cylinder and capsule get the same cylinder, without rounded ends; sphere, plane and
            // quad get the unit box, unlike Unity's own shapes.
            Mesh mesh = type == PrimitiveType.Cylinder ? Mesh.Cylinder(1f) : type == PrimitiveType.Capsule ? Mesh.Cylinder(1f) : Mesh.Box();
            if (type == PrimitiveType.Plane) go.transform.localScale = Vector3.one;
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
            switch (type)
            {
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
                default: go.AddComponent<MeshCollider>().sharedMesh = mesh; break;
            }
            return go;
        }
    }

    // ---------------------------------------------------------------- audio
    public class AudioClip : Object
    {
        public float length { get; private set; }
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioListener : Behaviour
    {
    }

    public class AudioSource : Behaviour
    {
        float endsAt = -1f;
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        /// <summary>Clips played, in order, for tests to read.</summary>
        public readonly List<AudioClip> played = new List<AudioClip>();
        public bool isPlaying { get { return endsAt >= 0f && (loop || Time.time < endsAt); } }
        public void Play() { if (clip == null) return; played.Add(clip); endsAt = Time.time + clip.length; }
        public void PlayOneShot(AudioClip c, float volumeScale) { if (c != null) played.Add(c); }
        public void Stop() { endsAt = -1f; }
    }
}
