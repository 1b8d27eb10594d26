// Stand-in for UnityEngine's renderers and materials: Renderer, MeshRenderer, SpriteRenderer, MeshFilter, TextMesh, Material, Shader (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
    public enum LightProbeUsage { Off = 0, BlendProbes = 1, UseProxyVolume = 2 }
    public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1, BlendProbesAndSkybox = 2, Simple = 3 }
}

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        static readonly Dictionary<int, float> s_globalFloats = new Dictionary<int, float>();

        /// <summary>
        /// This stub never fails: any name, even one no shader has, gives a new Shader with that
        /// name, while Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            var shader = new Shader();
            shader.name = name;
            return shader;
        }

        public static int PropertyToID(string name)
        {
            int id;
            if (!s_ids.TryGetValue(name, out id))
            {
                id = s_ids.Count + 1;
                s_ids.Add(name, id);
            }
            return id;
        }

        public static void SetGlobalFloat(string name, float value) { s_globalFloats[PropertyToID(name)] = value; }
        public static float GetGlobalFloat(string name) { float value; s_globalFloats.TryGetValue(PropertyToID(name), out value); return value; }
    }

    // Holds the properties set on it; a property it holds is one it has.
    public class Material : Object
    {
        readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
        readonly Dictionary<int, Color> m_colors = new Dictionary<int, Color>();
        readonly Dictionary<int, Texture> m_textures = new Dictionary<int, Texture>();
        readonly Dictionary<int, Vector4> m_st = new Dictionary<int, Vector4>();

        public Shader shader { get; set; }

        public Material(Shader shader)
        {
            this.shader = shader;
            SetColor("_Color", Color.white);
            SetTexture("_MainTex", null);
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            m_floats = new Dictionary<int, float>(source.m_floats);
            m_colors = new Dictionary<int, Color>(source.m_colors);
            m_textures = new Dictionary<int, Texture>(source.m_textures);
            m_st = new Dictionary<int, Vector4>(source.m_st);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public Vector2 mainTextureScale
        {
            get { var st = GetST(); return new Vector2(st.x, st.y); }
            set { var st = GetST(); m_st[Shader.PropertyToID("_MainTex")] = new Vector4(value.x, value.y, st.z, st.w); }
        }

        public Vector2 mainTextureOffset
        {
            get { var st = GetST(); return new Vector2(st.z, st.w); }
            set { var st = GetST(); m_st[Shader.PropertyToID("_MainTex")] = new Vector4(st.x, st.y, value.x, value.y); }
        }

        Vector4 GetST()
        {
            Vector4 st;
            return m_st.TryGetValue(Shader.PropertyToID("_MainTex"), out st) ? st : new Vector4(1, 1, 0, 0);
        }

        /// <summary>
        /// True here only for ids set on this material, which from the first constructor means just
        /// _Color and _MainTex. Scale and offset are not counted. Unity instead answers from the
        /// properties the shader declares.
        /// </summary>
        public bool HasProperty(int nameID) { return m_floats.ContainsKey(nameID) || m_colors.ContainsKey(nameID) || m_textures.ContainsKey(nameID); }
        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }

        public void SetFloat(int nameID, float value) { m_floats[nameID] = value; }
        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public float GetFloat(int nameID) { float value; m_floats.TryGetValue(nameID, out value); return value; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }

        public void SetColor(int nameID, Color value) { m_colors[nameID] = value; }
        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public Color GetColor(int nameID) { Color value; return m_colors.TryGetValue(nameID, out value) ? value : new Color(0, 0, 0, 0); }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }

        public void SetTexture(int nameID, Texture value) { m_textures[nameID] = value; }
        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public Texture GetTexture(int nameID) { Texture value; m_textures.TryGetValue(nameID, out value); return value; }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
    }

    // A renderer starts with one material, as an imported model has; material/materials give this renderer its own copies.
    public class Renderer : Component
    {
        Material[] m_shared = { new Material(Shader.Find("Standard")) { name = "Default-Material" } };
        bool m_instanced;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get { return m_shared.Length > 0 ? m_shared[0] : null; }
            set { m_shared = new[] { value }; m_instanced = false; }
        }

        public Material material
        {
            get { Instance(); return sharedMaterial; }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get { Instance(); return (Material[])m_shared.Clone(); }
            set { m_shared = (Material[])value.Clone(); m_instanced = true; }
        }

        void Instance()
        {
            if (m_instanced)
                return;
            var own = new Material[m_shared.Length];
            for (int i = 0; i < own.Length; i++)
                if (m_shared[i] != null)
                    own[i] = new Material(m_shared[i]) { name = m_shared[i].name + " (Instance)" };
            m_shared = own;
            m_instanced = true;
        }
    }

    public class MeshRenderer : Renderer
    {
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public Rendering.LightProbeUsage lightProbeUsage { get; set; } = Rendering.LightProbeUsage.BlendProbes;
        public Rendering.ReflectionProbeUsage reflectionProbeUsage { get; set; } = Rendering.ReflectionProbeUsage.BlendProbes;
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }
}
