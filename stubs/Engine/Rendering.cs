// Stand-in for the Unity engine's materials, textures, meshes, renderers, particles and cameras: plain working replacement, not the real engine (values only, nothing is drawn).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, DXT1 = 10, DXT5 = 12, BC7 = 25 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7, ARGBHalf = 2 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Shader : Object
    {
        private static readonly List<string> Ids = new List<string>();
        public static int PropertyToID(string name)
        {
            int i = Ids.IndexOf(name);
            if (i < 0) { Ids.Add(name); i = Ids.Count - 1; }
            return i;
        }
        internal static string NameOf(int id) => Ids[id];
        /// <summary>Any name is found: a new shader of that name.</summary>
        public static Shader Find(string name) => new Shader { name = name };
        public int renderQueue { get; set; } = 2000;
    }

    /// <summary>Keeps colours, textures and floats by property name. HasProperty is true once a property is set.</summary>
    public class Material : Object
    {
        private Dictionary<string, object> _values = new Dictionary<string, object>();
        private HashSet<string> _keywords = new HashSet<string>();
        private int _renderQueue = -1;
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            _renderQueue = source._renderQueue;
            CopyPropertiesFromMaterial(source);
        }
        public Shader shader { get; set; }
        public int renderQueue { get => _renderQueue >= 0 ? _renderQueue : shader != null ? shader.renderQueue : 2000; set => _renderQueue = value; }
        public void CopyPropertiesFromMaterial(Material m)
        {
            _values = new Dictionary<string, object>(m._values);
            _keywords = new HashSet<string>(m._keywords);
        }
        internal Material Copy() => new Material(this);

        private T Get<T>(string n, T fallback) => _values.TryGetValue(n, out object v) && v is T t ? t : fallback;
        public bool HasProperty(string n) => _values.ContainsKey(n);
        public bool HasProperty(int id) => HasProperty(Shader.NameOf(id));
        public void SetColor(string n, Color c) => _values[n] = c;
        public void SetColor(int id, Color c) => SetColor(Shader.NameOf(id), c);
        public Color GetColor(string n) => Get(n, Color.clear);
        public Color GetColor(int id) => GetColor(Shader.NameOf(id));
        public void SetFloat(string n, float f) => _values[n] = f;
        public void SetFloat(int id, float f) => SetFloat(Shader.NameOf(id), f);
        public float GetFloat(string n) => Get(n, 0f);
        public float GetFloat(int id) => GetFloat(Shader.NameOf(id));
        public void SetTexture(string n, Texture t) => _values[n] = new TextureSlot { Texture = t, Scale = GetTextureScale(n), Offset = GetTextureOffset(n) };
        public void SetTexture(int id, Texture t) => SetTexture(Shader.NameOf(id), t);
        public Texture GetTexture(string n) => Get<TextureSlot>(n, null)?.Texture;
        public Texture GetTexture(int id) => GetTexture(Shader.NameOf(id));
        public void SetTextureScale(string n, Vector2 s) => _values[n] = new TextureSlot { Texture = GetTexture(n), Scale = s, Offset = GetTextureOffset(n) };
        public void SetTextureOffset(string n, Vector2 o) => _values[n] = new TextureSlot { Texture = GetTexture(n), Scale = GetTextureScale(n), Offset = o };
        public Vector2 GetTextureScale(string n) => Get<TextureSlot>(n, null)?.Scale ?? Vector2.one;
        public Vector2 GetTextureOffset(string n) => Get<TextureSlot>(n, null)?.Offset ?? Vector2.zero;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public void EnableKeyword(string k) => _keywords.Add(k);
        public void DisableKeyword(string k) => _keywords.Remove(k);
        public bool IsKeywordEnabled(string k) => _keywords.Contains(k);
        private sealed class TextureSlot { public Texture Texture; public Vector2 Scale, Offset; }
    }

    /// <summary>Per-renderer overrides, kept like a Material's values.</summary>
    public sealed class MaterialPropertyBlock
    {
        internal Material Values = new Material((Shader)null);
        public void Clear() => Values = new Material((Shader)null);
        public void SetColor(int id, Color c) => Values.SetColor(id, c);
        public Color GetColor(int id) => Values.GetColor(id);
        public void SetFloat(int id, float f) => Values.SetFloat(id, f);
        public void SetTexture(int id, Texture t) => Values.SetTexture(id, t);
        internal MaterialPropertyBlock Copy() => new MaterialPropertyBlock { Values = new Material(Values) };
    }

    /// <summary>Pixels are kept as Color, row by row from the bottom (as in Unity).</summary>
    public class Texture : Object
    {
        internal Color[] pixels = new Color[0];
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapModeU { get; set; }
        public TextureWrapMode wrapModeV { get; set; }
        public TextureWrapMode wrapMode { get => wrapModeU; set => wrapModeU = wrapModeV = value; }
        public int anisoLevel { get; set; } = 1;
        public virtual bool isReadable => true;
        internal void Resize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }
        internal Color Sample(float u, float v) =>
            pixels.Length == 0 ? Color.clear : pixels[Mathf.Clamp((int)(v * height), 0, height - 1) * width + Mathf.Clamp((int)(u * width), 0, width - 1)];
    }

    public sealed class Texture2D : Texture
    {
        private bool _readable = true;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear = false)
        {
            // mipChain and linear are ignored and no mip levels exist. Unity builds a mip chain
            // when mipChain is true and treats the data as linear when asked.
            Resize(width, height);
            this.format = format;
        }
        public TextureFormat format { get; private set; }
        public override bool isReadable => _readable;
        private static Texture2D _white;
        /// <summary>4x4 white pixels, made on first use.</summary>
        public static Texture2D whiteTexture
        {
            get
            {
                if (_white != null) return _white;
                _white = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
                for (int i = 0; i < 16; i++) _white.pixels[i] = Color.white;
                return _white;
            }
        }
        private void CheckReadable()
        {
            if (!_readable) throw new UnityException("Texture '" + name + "' is not readable, the texture memory can not be accessed from scripts.");
        }
        /// <summary>
        /// Out-of-range coordinates are always clamped to the edge pixel. Unity clamps or repeats
        /// them according to the texture's wrap mode. For example, x = -1 gives column 0 here even
        /// when wrapMode is Repeat.
        /// </summary>
        public Color GetPixel(int x, int y) { CheckReadable(); return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
        public void SetPixel(int x, int y, Color c) { CheckReadable(); if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        public Color[] GetPixels() { CheckReadable(); return (Color[])pixels.Clone(); }
        public Color32[] GetPixels32() { CheckReadable(); return pixels.Select(c => (Color32)c).ToArray(); }
        public void SetPixels(Color[] colors) { CheckReadable(); Fill(colors.Length, i => colors[i]); }
        public void SetPixels32(Color32[] colors) { CheckReadable(); Fill(colors.Length, i => colors[i]); }
        private void Fill(int count, Func<int, Color> at)
        {
            if (count != pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            for (int i = 0; i < count; i++) pixels[i] = at(i);
        }
        public void Apply() => Apply(true, false);
        /// <summary>
        /// Only the readable check and the makeNoLongerReadable flag take effect, and updateMipmaps
        /// is ignored. Unity uploads the pixels to the GPU and rebuilds the mip levels.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { CheckReadable(); if (makeNoLongerReadable) _readable = false; }
        /// <summary>
        /// Only the reported format changes and the pixels stay exactly as they were. Unity's block
        /// compression is lossy, so later reads differ from the source.
        /// </summary>
        public void Compress(bool highQuality) { CheckReadable(); format = format == TextureFormat.RGB24 ? TextureFormat.DXT1 : TextureFormat.DXT5; }
        /// <summary>Copies from RenderTexture.active.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            CheckReadable();
            RenderTexture from = RenderTexture.active;
            // Unity reads from the current screen or back buffer when no RenderTexture is active.
            // This stub throws instead.
            if (from == null) throw new UnityException("ReadPixels needs an active RenderTexture in this stand-in.");
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (sx < from.width && sy < from.height && dx < width && dy < height) pixels[dy * width + dx] = from.pixels[sy * from.width + sx];
                }
        }
    }

    public sealed class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { Resize(width, height); }
        public static RenderTexture active { get; set; }
        /// <summary>
        /// A new texture is made on every call. Unity hands back pooled textures of matching size
        /// and format where it can.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default) =>
            new RenderTexture(width, height, depthBuffer);
        public static void ReleaseTemporary(RenderTexture t) => t.Release();
        /// <summary>
        /// This is empty, so the pixels stay readable after release. Unity frees the texture's GPU
        /// memory and its contents are lost.
        /// </summary>
        public void Release() { }
    }

    public static class Graphics
    {
        /// <summary>Copies source into dest, resampled by nearest pixel.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            // A null dest throws here. In Unity a null dest blits straight to the screen, and the
            // copy runs through a shader with the texture's filtering rather than nearest-pixel
            // sampling.
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    dest.pixels[y * dest.width + x] = source.Sample((x + 0.5f) / dest.width, (y + 0.5f) / dest.height);
        }
    }

    public class UnityException : Exception { public UnityException(string message) : base(message) { } }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
    }

    public sealed class Font : Object { }

    public sealed class Mesh : Object
    {
        private List<int>[] _triangles = { new List<int>() };
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Bounds bounds { get; set; }
        public int subMeshCount
        {
            get => _triangles.Length;
            set { var t = new List<int>[value]; for (int i = 0; i < value; i++) t[i] = i < _triangles.Length ? _triangles[i] : new List<int>(); _triangles = t; }
        }
        public int[] triangles { get => _triangles.SelectMany(t => t).ToArray(); set { subMeshCount = 1; _triangles[0] = value.ToList(); } }
        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        /// <summary>
        /// Only channel 0 is stored and other channels are silently dropped. Unity keeps UVs for
        /// each of its channels.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); }
        public void SetTriangles(List<int> t, int submesh) => _triangles[submesh] = t.ToList();
        public void SetTriangles(int[] t, int submesh) => _triangles[submesh] = t.ToList();
        public int[] GetTriangles(int submesh) => _triangles[submesh].ToArray();
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices) b.Encapsulate(v);
            bounds = b;
        }
        /// <summary>Face normals summed at each vertex.</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[vertices.Length];
            int[] t = triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                Vector3 f = Vector3.Cross(vertices[t[i + 1]] - vertices[t[i]], vertices[t[i + 2]] - vertices[t[i]]);
                n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
            }
            normals = n.Select(v => v.normalized).ToArray();
        }
        /// <summary>
        /// Every vertex gets the same fixed tangent (1, 0, 0, 1). Unity computes tangents from the
        /// mesh's normals and UVs.
        /// </summary>
        public void RecalculateTangents() => tangents = Enumerable.Repeat(new Vector4(1f, 0f, 0f, 1f), vertices.Length).ToArray();
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// mesh is the same object as sharedMesh here. In Unity the first read of mesh gives the
        /// filter its own copy, so edits do not reach other users of the shared mesh.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class Renderer : Component
    {
        private Material[] _materials = new Material[0];
        private HashSet<Material> _instanced = new HashSet<Material>();
        private MaterialPropertyBlock _block;
        private Dictionary<int, MaterialPropertyBlock> _blocks = new Dictionary<int, MaterialPropertyBlock>();
        public bool enabled { get; set; } = true;
        public Material[] sharedMaterials { get => (Material[])_materials.Clone(); set => _materials = (Material[])value.Clone(); }
        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set { if (_materials.Length == 0) _materials = new Material[1]; _materials[0] = value; }
        }
        /// <summary>Like Unity, the first read gives this renderer its own copies of its materials.</summary>
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < _materials.Length; i++)
                    if (_materials[i] != null && !_instanced.Contains(_materials[i]))
                    {
                        Material copy = _materials[i].Copy();
                        copy.name = _materials[i].name + " (Instance)";
                        _instanced.Add(_materials[i] = copy);
                    }
                return sharedMaterials;
            }
            set => sharedMaterials = value;
        }
        public Material material { get => materials.FirstOrDefault(); set => sharedMaterial = value; }
        public void SetPropertyBlock(MaterialPropertyBlock block) => _block = block?.Copy();
        public void SetPropertyBlock(MaterialPropertyBlock block, int materialIndex) => _blocks[materialIndex] = block?.Copy();
        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.Values = new Material((_block ?? new MaterialPropertyBlock()).Values);
        public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex) =>
            dest.Values = new Material((_blocks.TryGetValue(materialIndex, out var b) && b != null ? b : new MaterialPropertyBlock()).Values);
        internal override void AfterCopy() { _instanced = new HashSet<Material>(); _blocks = new Dictionary<int, MaterialPropertyBlock>(_blocks); _materials = (Material[])_materials.Clone(); }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh { get; set; } }

    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }
    public class ParticleSystemRenderer : Renderer { }

    public sealed class ParticleSystem : Component
    {
        private MinMaxGradient _startColor = new MinMaxGradient(Color.white);
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public MainModule main => new MainModule(this);

        public struct MainModule
        {
            private readonly ParticleSystem _system;
            internal MainModule(ParticleSystem system) { _system = system; }
            public MinMaxGradient startColor { get => _system._startColor; set => _system._startColor = value; }
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode { get; set; }
            public Color color { get; set; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; this.color = color; colorMax = color; }
            public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }

    public sealed class Camera : Behaviour { }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        /// <summary>The outermost Canvas above (or on) this one.</summary>
        public Canvas rootCanvas => gameObject.GetComponentsInParent<Canvas>(true).Last();
    }
}
