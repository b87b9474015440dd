// Stand-in for the Unity engine (UnityEngine drawing types): renderers, sprites, textures, materials, shaders, sorting layers.
// Plain holders of the values set on them; nothing is drawn. Missing art is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>Sorting layers in drawing order. Ids and values are indices into layerNames ("Default" is 0); data or tests set the list.</summary>
    public struct SortingLayer
    {
        private static List<string> s_Names = new List<string> { "Default" };
        public static string[] layerNames { get { return s_Names.ToArray(); } set { s_Names = new List<string>(value ?? new string[0]); } }

        public static bool IsValid(int id) { return id >= 0 && id < s_Names.Count; }
        public static int NameToID(string name) { int i = s_Names.IndexOf(name); return i < 0 ? 0 : i; }
        public static string IDToName(int id) { return IsValid(id) ? s_Names[id] : "<unknown layer>"; }
        /// <summary>
        /// Unity gives layers drawn before Default negative values, but here the value is the list
        /// index, so it is never below 0.
        /// </summary>
        public static int GetLayerValueFromID(int id) { return IsValid(id) ? id : 0; }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();

        /// <summary>Every shader name is available: the first Find makes it, later ones return the same shader.</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            lock (s_Shaders)
            {
                Shader s;
                // Unity returns null for a shader name it does not have, but here every name gets
                // a shader, made on the first call and reused after that.
                if (!s_Shaders.TryGetValue(name, out s) || s == null) s_Shaders[name] = s = new Shader { name = name };
                return s;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (s_Ids) { int id; if (!s_Ids.TryGetValue(name, out id)) s_Ids[name] = id = s_Ids.Count + 1; return id; }
        }
    }

    /// <summary>Material property values by id (Shader.PropertyToID), kept in a list so Instantiate copies them.</summary>
    public abstract class ShaderProperties : Object
    {
        [Serializable] internal struct Entry { public int id; public object value; }
        [SerializeField] internal List<Entry> m_Props = new List<Entry>();
        private List<Entry> Props { get { return m_Props ?? (m_Props = new List<Entry>()); } }
        private void Set(int id, object value)
        {
            int i = Props.FindIndex(e => e.id == id);
            if (i >= 0) m_Props[i] = new Entry { id = id, value = value }; else m_Props.Add(new Entry { id = id, value = value });
        }
        private object Get(int id) { int i = Props.FindIndex(e => e.id == id); return i >= 0 ? m_Props[i].value : null; }
        private T Get<T>(int id) { var v = Get(id); return v is T ? (T)v : default(T); }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { Set(nameID, value); }
        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { Set(nameID, value); }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { var v = Get(nameID); return v is Vector4 ? (Color)(Vector4)v : Get<Color>(nameID); }
        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { Set(nameID, value); }
        internal void CopyProperties(ShaderProperties from) { foreach (var e in from.Props) Set(e.id, e.value); }
    }

    public class Material : ShaderProperties
    {
        [SerializeField] private Shader m_Shader;
        // The renderer that made this copy through Renderer.material(s); a cloned renderer makes its own.
        [NonSerialized] internal Renderer m_Owner;

        public Material(Shader shader) { m_Shader = shader; }
        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            CopyProperties(source);
            name = source.name;
        }

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> m_Props = new Dictionary<int, object>();
        public void Clear() { m_Props.Clear(); }
        public void SetFloat(string name, float value) { m_Props[Shader.PropertyToID(name)] = value; }
        public void SetVector(string name, Vector4 value) { m_Props[Shader.PropertyToID(name)] = value; }
        internal void CopyFrom(MaterialPropertyBlock other) { foreach (var kv in other.m_Props) m_Props[kv.Key] = kv.Value; }
    }

    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public class Texture : Object
    {
        [SerializeField] protected int m_Width, m_Height;
        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
    }

    /// <summary>A pixel holder: blank (clear) until pixels are set. ReadPixels reads the screen, which is black here.</summary>
    public class Texture2D : Texture
    {
        [NonSerialized] private Color[] m_Pixels;
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// mipChain is ignored and no mip levels are kept, unlike Unity, which builds them when it
        /// is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { m_Width = width; m_Height = height; format = textureFormat; }

        private Color[] Pixels { get { if (m_Pixels == null || m_Pixels.Length != m_Width * m_Height) m_Pixels = new Color[Math.Max(0, m_Width * m_Height)]; return m_Pixels; } }

        public Color GetPixel(int x, int y)
        {
            if (m_Width <= 0 || m_Height <= 0) return Color.clear;
            // Out-of-range coordinates are always clamped here, while Unity clamps or repeats them
            // according to the texture's wrap mode.
            return Pixels[Mathf.Clamp(y, 0, m_Height - 1) * m_Width + Mathf.Clamp(x, 0, m_Width - 1)];
        }
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) Pixels[y * m_Width + x] = color; }
        /// <summary>
        /// Unity uploads the set pixels to the GPU here, but this stub draws nothing, so the body
        /// is empty.
        /// </summary>
        public void Apply() { }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++) SetPixel(destX + x, destY + y, Color.black);
        }

        /// <summary>A real PNG of the pixels (RGB for RGB24, else RGBA), rows written top first.</summary>
        public byte[] EncodeToPNG()
        {
            int channels = format == TextureFormat.RGB24 ? 3 : 4;
            var raw = new MemoryStream();
            for (int y = m_Height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < m_Width; x++)
                {
                    var c = GetPixel(x, y);
                    raw.WriteByte(ToByte(c.r)); raw.WriteByte(ToByte(c.g)); raw.WriteByte(ToByte(c.b));
                    if (channels == 4) raw.WriteByte(ToByte(c.a));
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var ihdr = new byte[13];
            BigEndian(ihdr, 0, (uint)m_Width); BigEndian(ihdr, 4, (uint)m_Height);
            ihdr[8] = 8; ihdr[9] = (byte)(channels == 4 ? 6 : 2);
            Chunk(png, "IHDR", ihdr); Chunk(png, "IDAT", z.ToArray()); Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static byte ToByte(float f) { return (byte)Mathf.RoundToInt(Mathf.Clamp01(f) * 255f); }
        private static void BigEndian(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
        private static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            BigEndian(head, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8); s.Write(data, 0, data.Length);
            uint crc = ~Crc32.Update(Crc32.Update(0xFFFFFFFF, head, 4, 4), data, 0, data.Length);
            var tail = new byte[4];
            BigEndian(tail, 0, crc);
            s.Write(tail, 0, 4);
        }
    }

    /// <summary>A region of a texture; with no art it is a blank 100x100 placeholder, pivot in the centre, 100 pixels per unit.</summary>
    public class Sprite : Object
    {
        [SerializeField] private Texture2D m_Texture;
        [SerializeField] private Rect m_Rect = new Rect(0, 0, 100, 100);
        [SerializeField] private Vector2 m_Pivot = new Vector2(50, 50);
        [SerializeField] private float m_PixelsPerUnit = 100f;

        public Texture2D texture
        {
            get { if (m_Texture == null) m_Texture = new Texture2D(Mathf.CeilToInt(m_Rect.xMax), Mathf.CeilToInt(m_Rect.yMax)) { name = name }; return m_Texture; }
        }
        public Rect textureRect { get { return m_Rect; } }
        public Bounds bounds
        {
            get
            {
                var size = new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0f);
                var center = new Vector3((m_Rect.width * 0.5f - m_Pivot.x) / m_PixelsPerUnit, (m_Rect.height * 0.5f - m_Pivot.y) / m_PixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }

        /// <summary>pivot is normalised (0..1 of the rect), as in Unity.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default(Vector4))
        {
            return new Sprite
            {
                m_Texture = texture, m_Rect = rect, m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                m_PixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "Sprite"
            };
        }
    }

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = new Material[0];
        [NonSerialized] private MaterialPropertyBlock m_Block;
        public int sortingLayerID;
        public int sortingOrder;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public string sortingLayerName { get { return SortingLayer.IDToName(sortingLayerID); } set { sortingLayerID = SortingLayer.NameToID(value); } }
        /// <summary>
        /// A plain Renderer has empty bounds at the transform's position in this stub, while Unity
        /// computes them from what the renderer draws.
        /// </summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }
        public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); } }

        /// <summary>Reading gives this renderer its own copies of its materials (once), as Unity does.</summary>
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++)
                    if (m_Materials[i] != null && !ReferenceEquals(m_Materials[i].m_Owner, this))
                        m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)", m_Owner = this };
                return (Material[])m_Materials.Clone();
            }
            set { sharedMaterials = value; foreach (var m in m_Materials) if (m != null) m.m_Owner = this; }
        }
        public Material material
        {
            get { var m = materials; return m.Length > 0 ? m[0] : null; }
            set { sharedMaterial = value; if (value != null) value.m_Owner = this; }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties) { properties.Clear(); if (m_Block != null) properties.CopyFrom(m_Block); }
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { m_Block = null; return; }
            m_Block = new MaterialPropertyBlock();
            m_Block.CopyFrom(properties);
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        private static Material s_Default;
        internal static Material defaultSpriteMaterial
        {
            get { if (s_Default == null) s_Default = new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" }; return s_Default; }
        }

        [SerializeField] private Sprite m_Sprite;
        public Color color = Color.white;

        public SpriteRenderer() { sharedMaterial = defaultSpriteMaterial; }

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }

        /// <summary>The sprite's bounds placed by the transform.</summary>
        public override Bounds bounds
        {
            get
            {
                if (m_Sprite == null) return new Bounds(transform.position, Vector3.zero);
                var local = m_Sprite.bounds;
                Vector3 size = local.size, s = transform.lossyScale;
                // Rotation moves the centre but does not turn the box here, while Unity's bounds
                // enclose the rotated sprite.
                return new Bounds(transform.TransformPoint(local.center), new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z)));
            }
        }
    }
}

namespace UnityEngine
{
    // Scene-view drawing of the editor: nothing is drawn here; the colour is held.
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}
