// Stand-in for UnityEngine's rendering types (engine API): canvas, renderers, mesh, material, shader, textures, sprite, camera, light, effects. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, BGRA32 = 14 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    internal static class BoundsUtil
    {
        /// <summary>World axis-aligned box around a local box of the transform (its eight corners through TransformPoint).</summary>
        internal static Bounds ToWorld(Transform t, Vector3 center, Vector3 size)
        {
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
            for (int i = 0; i < 8; i++)
            {
                var p = t.TransformPoint(center + new Vector3(((i & 1) - 0.5f) * size.x, (((i >> 1) & 1) - 0.5f) * size.y, (((i >> 2) & 1) - 0.5f) * size.z));
                min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
                max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public float scaleFactor { get; set; } = 1f;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    /// <summary>Keeps what a graphic hands it: color, materials, mesh and clipping.</summary>
    public sealed class CanvasRenderer : Component
    {
        private Color m_Color = Color.white;
        private Material[] m_Materials = new Material[0];
        private Texture m_Texture;
        private Mesh m_Mesh;

        public int materialCount { get { return m_Materials.Length; } set { Array.Resize(ref m_Materials, Math.Max(0, value)); } }
        public bool hasRectClipping { get; private set; }
        public Rect clipRect { get; private set; }
        public bool cull { get; set; }

        public void SetColor(Color color) { m_Color = color; }
        public Color GetColor() { return m_Color; }
        public void SetAlpha(float alpha) { m_Color.a = alpha; }
        public void SetMaterial(Material material, int index) { m_Materials[index] = material; }
        public void SetMaterial(Material material, Texture texture) { if (m_Materials.Length == 0) materialCount = 1; m_Materials[0] = material; m_Texture = texture; }
        public void SetTexture(Texture texture) { m_Texture = texture; }
        public void SetMesh(Mesh mesh) { m_Mesh = mesh; }
        public void EnableRectClipping(Rect rect) { hasRectClipping = true; clipRect = rect; }
        public void DisableRectClipping() { hasRectClipping = false; }
        public void Clear() { m_Mesh = null; }
    }

    public class Renderer : Component
    {
        private Material[] m_Shared = new Material[0];
        private bool m_Instanced;

        public bool enabled { get; set; } = true;
        /// <summary>
        /// Here this is true whenever the renderer is enabled and its object active, unlike Unity,
        /// where it is true only while some camera sees the renderer.
        /// </summary>
        public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
        public int sortingOrder { get; set; }

        public Material sharedMaterial
        {
            get { return m_Shared.Length > 0 ? m_Shared[0] : null; }
            set { if (m_Shared.Length == 0) m_Shared = new Material[1]; else m_Shared = (Material[])m_Shared.Clone(); m_Shared[0] = value; m_Instanced = false; }
        }

        public Material[] sharedMaterials { get { return (Material[])m_Shared.Clone(); } set { m_Shared = (Material[])(value ?? new Material[0]).Clone(); m_Instanced = false; } }

        /// <summary>As the engine: the first read copies the shared materials into this renderer's own instances.</summary>
        public Material material { get { Instance(); return sharedMaterial; } set { sharedMaterial = value; } }
        public Material[] materials { get { Instance(); return sharedMaterials; } set { sharedMaterials = value; } }

        private void Instance()
        {
            if (m_Instanced) return;
            for (int i = 0; i < m_Shared.Length; i++)
                if (m_Shared[i] != null) m_Shared[i] = new Material(m_Shared[i]) { name = m_Shared[i].name + " (Instance)" };
            m_Instanced = true;
        }

        /// <summary>World box of the MeshFilter's mesh; a point at the position without one.</summary>
        public Bounds bounds
        {
            get
            {
                var mf = GetComponent<MeshFilter>();
                var mesh = mf != null ? mf.sharedMesh : null;
                return mesh != null ? BoundsUtil.ToWorld(transform, mesh.bounds.center, mesh.bounds.size) : new Bounds(transform.position, Vector3.zero);
            }
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh { get; set; } }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        /// <summary>
        /// This does nothing here, while Unity's Clear removes all points of the trail.
        /// </summary>
        public void Clear() { }
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = new Vector3[0];
        public int positionCount { get { return m_Positions.Length; } set { Array.Resize(ref m_Positions, Math.Max(0, value)); } }
        public float widthMultiplier { get; set; } = 1f;
        public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
        public void SetPositions(Vector3[] positions) { Array.Copy(positions, m_Positions, Math.Min(positions.Length, m_Positions.Length)); }
    }

    public sealed class MeshFilter : Component
    {
        private Mesh m_Mesh;
        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }

        /// <summary>As the engine: the first read gives this filter its own copy of a shared mesh.</summary>
        public Mesh mesh
        {
            get
            {
                if (m_Mesh != null && !m_Mesh.m_IsInstance) m_Mesh = m_Mesh.Copy();
                return m_Mesh;
            }
            set { m_Mesh = value; }
        }
    }

    /// <summary>Mesh data held as arrays; reads return copies, as in the engine.</summary>
    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0], m_Normals = new Vector3[0];
        private Vector4[] m_Tangents = new Vector4[0];
        private Vector2[] m_Uv = new Vector2[0], m_Uv2 = new Vector2[0];
        private Color[] m_Colors = new Color[0];
        private int[] m_Triangles = new int[0];
        internal bool m_IsInstance;

        private static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }
        internal Mesh Copy()
        {
            var m = (Mesh)MemberwiseClone();
            m.Register();
            m.m_IsInstance = true;
            m.name = name + " Instance";
            return m;
        }

        public Vector3[] vertices { get { return Copy(m_Vertices); } set { m_Vertices = Copy(value); } }
        public Vector3[] normals { get { return Copy(m_Normals); } set { m_Normals = Copy(value); } }
        public Vector4[] tangents { get { return Copy(m_Tangents); } set { m_Tangents = Copy(value); } }
        public Vector2[] uv { get { return Copy(m_Uv); } set { m_Uv = Copy(value); } }
        public Vector2[] uv2 { get { return Copy(m_Uv2); } set { m_Uv2 = Copy(value); } }
        public Color[] colors { get { return Copy(m_Colors); } set { m_Colors = Copy(value); } }
        public int vertexCount { get { return m_Vertices.Length; } }
        public Bounds bounds { get; set; }

        /// <summary>Setting the triangles recalculates the bounds, as the engine does.</summary>
        public int[] triangles { get { return Copy(m_Triangles); } set { m_Triangles = Copy(value); RecalculateBounds(); } }


        public void Clear()
        {
            m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Tangents = new Vector4[0];
            m_Uv = new Vector2[0]; m_Uv2 = new Vector2[0]; m_Colors = new Color[0]; m_Triangles = new int[0];
            bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = new Bounds(); return; }
            Vector3 min = m_Vertices[0], max = min;
            foreach (var v in m_Vertices)
            {
                min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
                max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }
    }

    /// <summary>Shader properties by id (Shader.PropertyToID) and keywords. A property exists once set (or copied from the source material).</summary>
    public class Material : Object
    {
        private Dictionary<int, object> m_Props = new Dictionary<int, object>();
        private List<string> m_Keywords = new List<string>();

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            m_Props = new Dictionary<int, object>(source.m_Props);
            m_Keywords = new List<string>(source.m_Keywords);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        private T Get<T>(int id) { object v; return m_Props.TryGetValue(id, out v) && v is T ? (T)v : default(T); }
        public bool HasProperty(int nameID) { return m_Props.ContainsKey(nameID); }
        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return Get<float>(nameID); }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public void SetFloat(int nameID, float value) { m_Props[nameID] = value; }
        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public Color GetColor(int nameID) { return Get<Color>(nameID); }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public void SetColor(int nameID, Color value) { m_Props[nameID] = value; }
        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetVector(string name, Vector4 value) { m_Props[Shader.PropertyToID(name)] = value; }
        public Texture GetTexture(int nameID) { return Get<Texture>(nameID); }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public void SetTexture(int nameID, Texture value) { m_Props[nameID] = value; }
        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void EnableKeyword(string keyword) { if (!m_Keywords.Contains(keyword)) m_Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return m_Keywords.Contains(keyword); }
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        private static readonly Dictionary<int, object> s_Globals = new Dictionary<int, object>();
        private static readonly HashSet<string> s_Keywords = new HashSet<string>();
        private static readonly Dictionary<string, Shader> s_Found = new Dictionary<string, Shader>();

        private Shader() { }

        /// <summary>The same name always gives the same id.</summary>
        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                int id;
                if (!s_Ids.TryGetValue(name, out id)) s_Ids[name] = id = s_Ids.Count + 1;
                return id;
            }
        }

        public static Shader Find(string name)
        {
            Shader s;
            // A name that is not known gives a new Shader in this stub and is remembered for later
            // calls, unlike Unity, which returns null for a shader it cannot find.
            if (!s_Found.TryGetValue(name, out s) || s == null) s_Found[name] = s = new Shader { name = name };
            return s;
        }

        public static void SetGlobalFloat(string name, float value) { s_Globals[PropertyToID(name)] = value; }
        public static void EnableKeyword(string keyword) { s_Keywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { s_Keywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { return s_Keywords.Contains(keyword); }
    }

    public class Texture : Object
    {
        internal int m_Width, m_Height;
        public virtual int width { get { return m_Width; } }
        public virtual int height { get { return m_Height; } }
        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>Size and pixels kept in memory (allocated on first pixel access); image files give their size from the header, not decoded pixels.</summary>
    public sealed class Texture2D : Texture
    {
        private Color[] m_Pixels;
        private byte[] m_Data;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { m_Width = width; m_Height = height; format = textureFormat; }

        public TextureFormat format { get; private set; }
        public bool isReadable { get; private set; } = true;

        private Color[] Pixels() { return m_Pixels ?? (m_Pixels = new Color[m_Width * m_Height]); }

        public bool LoadImage(byte[] data) { return LoadImage(data, false); }

        /// <summary>PNG or JPEG data: takes the image's width and height; false (texture unchanged) for anything else.</summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            int w, h;
            if (!ImageSize(data, out w, out h)) return false;
            m_Width = w; m_Height = h; m_Pixels = null; m_Data = data;
            format = data[0] == 0x89 ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            isReadable = !markNonReadable;
            return true;
        }

        private static bool ImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 24) return false;
            if (d[0] == 0x89 && d[1] == 0x50 && d[2] == 0x4E && d[3] == 0x47 && d[12] == 0x49 && d[13] == 0x48 && d[14] == 0x44 && d[15] == 0x52)
            {
                w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return w > 0 && h > 0;
            }
            if (d[0] != 0xFF || d[1] != 0xD8) return false;
            for (int i = 2; i + 8 < d.Length;)
            {
                if (d[i] != 0xFF) return false;
                int marker = d[i + 1];
                if (marker == 0xFF) { i++; continue; }
                int len = (d[i + 2] << 8) | d[i + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    h = (d[i + 5] << 8) | d[i + 6];
                    w = (d[i + 7] << 8) | d[i + 8];
                    return w > 0 && h > 0;
                }
                i += 2 + len;
            }
            return false;
        }

        public void LoadRawTextureData(byte[] data) { m_Data = data; m_Pixels = null; }

        public Color[] GetPixels() { return (Color[])Pixels().Clone(); }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length < m_Width * m_Height) throw new ArgumentException("Array size must be at least width*height");
            m_Pixels = colors.Take(m_Width * m_Height).ToArray();
        }

        public bool Resize(int width, int height) { m_Width = width; m_Height = height; m_Pixels = null; return true; }

        // Uploading to the graphics card: nothing to do here beyond dropping readability when asked.
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { if (makeNoLongerReadable) isReadable = false; }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { m_Width = width; m_Height = height; this.depth = depth; }
        public int depth { get; set; }
        public bool Create() { return m_Created = true; }
        public void Release() { m_Created = false; }
        private bool m_Created;
    }

    public sealed class Sprite : Object
    {
        private Sprite() { }
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>In pixels from the rect's corner.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        public Bounds bounds
        {
            get { return new Bounds(new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f), new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f)); }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }

        /// <summary>pivot is relative to the rect (0..1).</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
        }
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public int fontSize { get; set; }
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
        public int fontSize { get; set; }
        public TextAnchor anchor { get; set; }
        public Font font { get; set; }
    }

    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float range { get; set; } = 10f;
        public int cullingMask { get; set; } = -1;
    }

    /// <summary>A pinhole camera: its projection comes from the field of view and the aspect of its pixel rect (the screen or its target texture), unless set.</summary>
    public sealed class Camera : Behaviour
    {
        private Matrix4x4? m_Projection;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }

        private float TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        private float TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        public int pixelWidth { get { return (int)(TargetWidth * rect.width); } }
        public int pixelHeight { get { return (int)(TargetHeight * rect.height); } }
        public float aspect { get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; } }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (m_Projection.HasValue) return m_Projection.Value;
                float f = 1f / Mathf.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f), n = nearClipPlane, fa = farClipPlane;
                return new Matrix4x4 { m00 = f / aspect, m11 = f, m22 = -(fa + n) / (fa - n), m23 = -2f * fa * n / (fa - n), m32 = -1f };
            }
            set { m_Projection = value; }
        }


        public static Camera[] allCameras { get { return FindObjectsOfType<Camera>().Where(c => c.isActiveAndEnabled).ToArray(); } }
        public static Camera main { get { return allCameras.FirstOrDefault(c => c.CompareTag("MainCamera")); } }

        /// <summary>x, y from 0 to 1 across the camera's rect; z is the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var p = projectionMatrix;
            float cx = p.m00 * v.x + p.m01 * v.y - p.m02 * v.z + p.m03, cy = p.m10 * v.x + p.m11 * v.y - p.m12 * v.z + p.m13;
            float cw = p.m30 * v.x + p.m31 * v.y - p.m32 * v.z + p.m33;
            if (cw == 0f) cw = 1e-6f;
            return new Vector3(cx / cw * 0.5f + 0.5f, cy / cw * 0.5f + 0.5f, v.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var inv = projectionMatrix.inverse;
            float nx = position.x * 2f - 1f, ny = position.y * 2f - 1f;
            float x = inv.m00 * nx + inv.m01 * ny - inv.m02 + inv.m03, y = inv.m10 * nx + inv.m11 * ny - inv.m12 + inv.m13;
            float z = inv.m20 * nx + inv.m21 * ny - inv.m22 + inv.m23, w = inv.m30 * nx + inv.m31 * ny - inv.m32 + inv.m33;
            Vector3 view = new Vector3(x / w, y / w, -z / w);
            if (view.z != 0f) view *= position.z / view.z;
            return transform.position + transform.rotation * view;
        }
    }

    /// <summary>Playing state and the modules the game sets; no particles are simulated.</summary>
    public sealed class ParticleSystem : Component
    {
        private Vector3 m_ShapeScale = Vector3.one;
        private bool m_EmissionEnabled = true, m_Loop = true;
        private float m_Duration = 5f;

        public struct ShapeModule
        {
            internal ParticleSystem m_System;
            public Vector3 scale { get { return m_System.m_ShapeScale; } set { m_System.m_ShapeScale = value; } }
        }

        public struct EmissionModule
        {
            internal ParticleSystem m_System;
            public bool enabled { get { return m_System.m_EmissionEnabled; } set { m_System.m_EmissionEnabled = value; } }
        }

        public struct MainModule
        {
            internal ParticleSystem m_System;
            public bool loop { get { return m_System.m_Loop; } set { m_System.m_Loop = value; } }
            public float duration { get { return m_System.m_Duration; } set { m_System.m_Duration = value; } }
        }

        public ShapeModule shape { get { return new ShapeModule { m_System = this }; } }
        public MainModule main { get { return new MainModule { m_System = this }; } }
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }

        public void Play() { Play(true); }
        /// <summary>
        /// withChildren is ignored and only this system's flags change, unlike Unity, where true
        /// also plays, pauses or stops the child systems. The same holds for Pause, Stop and Clear
        /// below.
        /// </summary>
        public void Play(bool withChildren) { isPlaying = true; isPaused = false; }
        public void Pause() { Pause(true); }
        public void Pause(bool withChildren) { if (isPlaying) { isPlaying = false; isPaused = true; } }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { isPlaying = isPaused = false; }
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { }
    }
}
