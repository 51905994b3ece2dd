// Stand-in for Unity's UnityEngine (the game engine): plain replacement so the mod can run outside the game.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly,
    }

    public enum BlendMode
    {
        Zero,
        One,
        DstColor,
        SrcColor,
        OneMinusDstColor,
        SrcAlpha,
        OneMinusSrcColor,
        DstAlpha,
        OneMinusDstAlpha,
        SrcAlphaSaturate,
        OneMinusSrcAlpha,
    }
}

namespace UnityEngine
{
    public static class Screen
    {
        /// <summary>
        /// The size is fixed at 1920 by 1080, whereas Unity reports the real window or screen size.
        /// </summary>
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }

    /// <summary>
    /// A fixed top-down camera: world (x, y, z) shows at screen (4x, 4z) pixels from the
    /// bottom-left, depth 1000 - y.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        private const float PixelsPerUnit = 4f;
        private const float Altitude = 1000f;
        private static Camera s_main;

        /// <summary>Created on first use as "Main Camera" (kept across save loads).</summary>
        public static Camera main
        {
            get
            {
                // Unity never creates a camera here: it returns null when no enabled camera is
                // tagged MainCamera.
                if (s_main == null) {
                    var go = new GameObject("Main Camera");
                    Object.DontDestroyOnLoad(go);
                    go.transform.position = new Vector3(0f, Altitude, 0f);
                    s_main = go.AddComponent<Camera>();
                }
                return s_main;
            }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return new Vector3(position.x * PixelsPerUnit, position.z * PixelsPerUnit, Altitude - position.y);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return new Ray(new Vector3(position.x / PixelsPerUnit, Altitude, position.y / PixelsPerUnit),
                new Vector3(0f, -1f, 0f));
        }
    }

    public static class Physics
    {
        /// <summary>Hits the ground plane y = 0.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity)
        {
            hitInfo = default(RaycastHit);
            var dir = ray.direction;
            if (dir.y >= 0f) {
                return false;
            }
            float t = -ray.origin.y / dir.y;
            float distance = t * dir.magnitude;
            if (t < 0f || distance > maxDistance) {
                return false;
            }
            hitInfo.point = ray.origin + dir * t;
            hitInfo.distance = distance;
            return true;
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

        /// <summary>A shader with this name (one per name); null for an empty name.</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) {
                return null;
            }
            // Any non-empty name gets a new shader, whereas Unity's Shader.Find returns null for a
            // name it does not know.
            if (!s_shaders.TryGetValue(name, out var shader) || shader == null) {
                shader = new Shader { name = name };
                s_shaders[name] = shader;
            }
            return shader;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, int> m_ints = new Dictionary<string, int>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            color = source.color;
            renderQueue = source.renderQueue;
            foreach (var kv in source.m_ints) {
                m_ints[kv.Key] = kv.Value;
            }
        }

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public int renderQueue { get; set; } = 2000;

        public void SetInt(string name, int value)
        {
            m_ints[name] = value;
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; }
        public int[] triangles { get; set; }
        public Vector3[] normals { get; set; }
        public Vector2[] uv { get; set; }
    }

    public class Renderer : Component
    {
        private Material m_shared;
        private Material m_instance;
        private Bounds? m_bounds;

        public bool enabled { get; set; } = true;

        /// <summary>As set; until set, an empty box at the transform's position.</summary>
        public Bounds bounds
        {
            get { return m_bounds ?? new Bounds(transform != null ? transform.position : Vector3.zero, Vector3.zero); }
            set { m_bounds = value; }
        }

        public Material sharedMaterial
        {
            get { return m_shared; }
            set { m_shared = value; }
        }

        /// <summary>This renderer's own copy of the shared material, made on first access.</summary>
        public Material material
        {
            get
            {
                if (m_instance == null || !ReferenceEquals(m_shared, m_instance)) {
                    // The copy keeps the source's name unchanged; Unity adds " (Instance)" to the
                    // name of the copy it makes.
                    m_instance = m_shared != null ? new Material(m_shared) : new Material(Shader.Find("Standard"));
                    m_shared = m_instance;
                }
                return m_instance;
            }
            set { m_shared = m_instance = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
        public int sortingOrder { get; set; }
        public UnityEngine.Rendering.ShadowCastingMode shadowCastingMode { get; set; } = UnityEngine.Rendering.ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight,
    }

    public enum TextAlignment
    {
        Left,
        Center,
        Right,
    }

    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic,
    }

    /// <summary>3D text; adding it also adds the MeshRenderer that draws it.</summary>
    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
        public float characterSize { get; set; } = 1f;
        public int fontSize { get; set; }
        public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;
        public TextAlignment alignment { get; set; } = TextAlignment.Left;
        public FontStyle fontStyle { get; set; } = FontStyle.Normal;

        internal override void OnAdded()
        {
            if (gameObject.GetComponent<MeshRenderer>() == null) {
                gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("GUI/Text Shader"));
            }
        }
    }

    public enum TextureFormat
    {
        RGBA32,
        ARGB32,
        RGB24,
    }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public class Texture2D : Texture
    {
        private static Texture2D s_white;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
        }

        public TextureFormat format { get; }

        public static Texture2D whiteTexture
        {
            get
            {
                if (s_white == null) {
                    s_white = new Texture2D(4, 4) { name = "WhiteTexture" };
                    Object.DontDestroyOnLoad(s_white);
                }
                return s_white;
            }
        }
    }

    public static class ImageConversion
    {
        private static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        /// <summary>Reads the PNG's size (IHDR) into the texture; false and no change when not a PNG.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (tex == null || data == null || data.Length < 24) {
                return false;
            }
            // Only PNG data is accepted, and no pixels are decoded; Unity's LoadImage also decodes
            // JPG data and fills the texture's pixels.
            for (int i = 0; i < PngSignature.Length; i++) {
                if (data[i] != PngSignature[i]) {
                    return false;
                }
            }
            if (data[12] != (byte)'I' || data[13] != (byte)'H' || data[14] != (byte)'D' || data[15] != (byte)'R') {
                return false;
            }
            tex.width = ReadBigEndian(data, 16);
            tex.height = ReadBigEndian(data, 20);
            return true;
        }

        private static int ReadBigEndian(byte[] data, int offset)
        {
            return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
        }
    }

    /// <summary>Immediate-mode drawing: records what OnGUI drew this frame.</summary>
    public static class GUI
    {
        public static Color color { get; set; } = Color.white;

        /// <summary>
        /// The body is empty, so nothing is drawn or recorded; in Unity, calling this inside OnGUI
        /// draws the texture within the given rect.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image)
        {
        }
    }
}
