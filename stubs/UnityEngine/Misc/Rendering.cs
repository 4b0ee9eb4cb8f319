// Stand-in for Unity's rendering objects (engine): renderers, meshes, materials, shaders and textures as plain state.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keeps rendering objects as plain state. Shader property names map to ids in one shared
    /// static table, and materials store their values in a dictionary keyed by those ids. Renderers
    /// hold a material array that is copied on read, and a gradient blends its sorted keys
    /// linearly. Nothing is drawn or sampled.
    /// </summary>
    public enum MaterialPropertyType
    {
        Float,
        Int,
        Vector,
        Matrix,
        Texture,
        ConstantBuffer,
        ComputeBuffer
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        private static readonly List<string> s_Names = new List<string>();
        private static readonly Dictionary<int, object> s_Globals = new Dictionary<int, object>();

        /// <summary>
        /// Ids count up from 0 in the order names are first seen: the first new name gets 0 and the
        /// next gets 1. This differs from Unity, where the engine assigns the ids, so code must not
        /// rely on particular values.
        /// </summary>
        public static int PropertyToID(string name)
        {
            if (!s_Ids.TryGetValue(name, out int id))
            {
                id = s_Names.Count;
                s_Names.Add(name);
                s_Ids[name] = id;
            }
            return id;
        }

        internal static string IdToName(int id) => id >= 0 && id < s_Names.Count ? s_Names[id] : null;

        public static void SetGlobalFloat(string name, float value) => s_Globals[PropertyToID(name)] = value;
        public static void SetGlobalFloat(int nameID, float value) => s_Globals[nameID] = value;
        public static void SetGlobalVector(string name, Vector4 value) => s_Globals[PropertyToID(name)] = value;
        public static void SetGlobalVector(int nameID, Vector4 value) => s_Globals[nameID] = value;
    }

    public class Material : Object
    {
        private readonly Dictionary<int, object> m_Values = new Dictionary<int, object>();

        private Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (KeyValuePair<int, object> kv in source.m_Values) m_Values[kv.Key] = kv.Value;
        }

        public Shader shader { get; set; }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        private T Get<T>(int id) => m_Values.TryGetValue(id, out object v) && v is T t ? t : default;

        public void SetColor(string name, Color value) => m_Values[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => m_Values[nameID] = value;
        public Color GetColor(string name) => Get<Color>(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => Get<Color>(nameID);

        public void SetFloat(string name, float value) => m_Values[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => m_Values[nameID] = value;
        public float GetFloat(string name) => Get<float>(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => Get<float>(nameID);

        public void SetInt(string name, int value) => m_Values[Shader.PropertyToID(name)] = value;
        public void SetInt(int nameID, int value) => m_Values[nameID] = value;

        public void SetVector(string name, Vector4 value) => m_Values[Shader.PropertyToID(name)] = value;
        public void SetVector(int nameID, Vector4 value) => m_Values[nameID] = value;
        public Vector4 GetVector(string name) => Get<Vector4>(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => Get<Vector4>(nameID);

        public void SetTexture(string name, Texture value) => m_Values[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => m_Values[nameID] = value;

        public string[] GetPropertyNames(MaterialPropertyType type) => m_Values.Where(kv => type switch
        {
            MaterialPropertyType.Float => kv.Value is float,
            MaterialPropertyType.Int => kv.Value is int,
            MaterialPropertyType.Vector => kv.Value is Vector4 || kv.Value is Color,
            MaterialPropertyType.Texture => kv.Value is Texture,
            _ => false
        }).Select(kv => Shader.IdToName(kv.Key)).ToArray();
    }

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = Array.Empty<Material>();
        private bool m_Instanced;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = value != null ? (Material[])value.Clone() : Array.Empty<Material>();
        }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                else m_Materials = (Material[])m_Materials.Clone();
                m_Materials[0] = value;
            }
        }

        // As in Unity, reading the non-shared materials gives this renderer its own copies once.
        public Material[] materials
        {
            get
            {
                if (!m_Instanced)
                {
                    m_Materials = m_Materials.Select(m => m != null ? new Material(m) { name = m.name + " (Instance)" } : null).ToArray();
                    m_Instanced = true;
                }
                return (Material[])m_Materials.Clone();
            }
            set
            {
                sharedMaterials = value;
                m_Instanced = true;
            }
        }

        public Material material
        {
            get => materials.FirstOrDefault();
            set => sharedMaterial = value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] private Mesh m_Mesh;
        private readonly Dictionary<int, float> m_Weights = new Dictionary<int, float>();

        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }

        public float GetBlendShapeWeight(int index) => m_Weights.TryGetValue(index, out float w) ? w : 0f;
        public void SetBlendShapeWeight(int index, float value) => m_Weights[index] = value;
    }

    public class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;

        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        /// <summary>
        /// Here this returns the same mesh as sharedMesh. In Unity, reading mesh gives the filter
        /// its own copy of the shared mesh the first time.
        /// </summary>
        public Mesh mesh { get => m_Mesh; set => m_Mesh = value; }
    }

    public class Mesh : Object
    {
        private Vector3[] m_Vertices = Array.Empty<Vector3>();
        [SerializeField] private int m_BlendShapeCount;

        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = value ?? Array.Empty<Vector3>(); }
        /// <summary>
        /// Triangles and normals are stored and returned as the same arrays, so editing a returned
        /// array changes the mesh. Unity returns a fresh copy on each read.
        /// </summary>
        public int[] triangles { get; set; } = Array.Empty<int>();
        public Vector3[] normals { get; set; } = Array.Empty<Vector3>();
        public int blendShapeCount => m_BlendShapeCount;

        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            int[] t = triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                Vector3 face = Vector3.Cross(m_Vertices[t[i + 1]] - m_Vertices[t[i]], m_Vertices[t[i + 2]] - m_Vertices[t[i]]);
                n[t[i]] += face;
                n[t[i + 1]] += face;
                n[t[i + 2]] += face;
            }
            normals = n.Select(v => v.normalized).ToArray();
        }
    }

    public class Texture : Object
    {
        [SerializeField] private int m_Width;
        [SerializeField] private int m_Height;

        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
    }

    public class Texture2D : Texture
    {
        private Texture2D() { }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>A texture here is a blank placeholder without pixels: every pixel reads as white.</summary>
        public Color GetPixelBilinear(float u, float v) => Color.white;
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// The depth argument is ignored here, while Unity keeps it as the texture's depth buffer
        /// bits.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }
    }

    public class Sprite : Object
    {
        [SerializeField] private Texture2D m_Texture;

        public Texture2D texture => m_Texture;
    }

    public static class GL
    {
        // Nothing is drawn, so there are no pixels to clear.
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
        }
    }

    public struct LOD
    {
        public Renderer[] renderers;
    }

    public class LODGroup : Component
    {
        [SerializeField] private LOD[] m_LODs = Array.Empty<LOD>();

        public LOD[] GetLODs() => (LOD[])m_LODs.Clone();
    }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public Color Evaluate(float time)
        {
            Color c = Lerp(colorKeys.Select(k => (k.time, new Vector4(k.color.r, k.color.g, k.color.b, 0f))).ToArray(), time);
            c.a = Lerp(alphaKeys.Select(k => (k.time, new Vector4(k.alpha, 0f, 0f, 0f))).ToArray(), time).r;
            return c;
        }

        private static Color Lerp((float time, Vector4 value)[] keys, float t)
        {
            if (keys.Length == 0) return Color.white;
            keys = keys.OrderBy(k => k.time).ToArray();
            if (t <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                if (t <= keys[i].time)
                {
                    float f = (t - keys[i - 1].time) / Math.Max(1e-6f, keys[i].time - keys[i - 1].time);
                    return Vector4.Lerp(keys[i - 1].value, keys[i].value, f);
                }
            }
            return keys[keys.Length - 1].value;
        }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }
}
