// Stand-in for UnityEngine.Material (Unity engine): shader, keywords and property values kept in dictionaries.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private const string COLOR = "_Color";
        private const string MAIN_TEX = "_MainTex";
        private const string ST_SUFFIX = "_ST";

        private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();
        private readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        private readonly HashSet<string> m_Keywords = new HashSet<string>();

        /// <summary>A new material has its shader's main colour (white) and main texture (none), as Unity's shaders declare them.</summary>
        public Material(Shader shader)
        {
            this.shader = shader;
            m_Vectors[COLOR] = Color.white;
            m_Textures[MAIN_TEX] = null;
            m_Vectors[MAIN_TEX + ST_SUFFIX] = new Vector4(1f, 1f, 0f, 0f);
        }

        public Material(Material source)
        {
            CopyFrom(source);
            m_Name = source.m_Name;
        }

        private Material() { }

        public Shader shader { get; set; }

        public Color color
        {
            get { return GetColor(COLOR); }
            set { SetColor(COLOR, value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture(MAIN_TEX); }
            set { SetTexture(MAIN_TEX, value); }
        }

        public Vector2 mainTextureScale
        {
            get { Vector4 st = GetTextureST(MAIN_TEX); return new Vector2(st.x, st.y); }
            set { Vector4 st = GetTextureST(MAIN_TEX); m_Vectors[MAIN_TEX + ST_SUFFIX] = new Vector4(value.x, value.y, st.z, st.w); }
        }

        public Vector2 mainTextureOffset
        {
            get { Vector4 st = GetTextureST(MAIN_TEX); return new Vector2(st.z, st.w); }
            set { Vector4 st = GetTextureST(MAIN_TEX); m_Vectors[MAIN_TEX + ST_SUFFIX] = new Vector4(st.x, st.y, value.x, value.y); }
        }

        public bool HasProperty(string name) => m_Floats.ContainsKey(name) || m_Vectors.ContainsKey(name) || m_Textures.ContainsKey(name);

        public void SetFloat(string name, float value) => m_Floats[name] = value;
        public float GetFloat(string name) => m_Floats.TryGetValue(name, out float v) ? v : 0f;

        public void SetColor(string name, Color value) => m_Vectors[name] = value;
        public Color GetColor(string name) => m_Vectors.TryGetValue(name, out Vector4 v) ? (Color)v : new Color(0f, 0f, 0f, 0f);

        public void SetVector(string name, Vector4 value) => m_Vectors[name] = value;
        public Vector4 GetVector(string name) => m_Vectors.TryGetValue(name, out Vector4 v) ? v : Vector4.zero;

        public void SetTexture(string name, Texture value) => m_Textures[name] = value;
        public Texture GetTexture(string name) => m_Textures.TryGetValue(name, out Texture t) ? t : null;

        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);

        private Vector4 GetTextureST(string name) => m_Vectors.TryGetValue(name + ST_SUFFIX, out Vector4 st) ? st : new Vector4(1f, 1f, 0f, 0f);

        private void CopyFrom(Material source)
        {
            shader = source.shader;
            foreach (var pair in source.m_Floats) m_Floats[pair.Key] = pair.Value;
            foreach (var pair in source.m_Vectors) m_Vectors[pair.Key] = pair.Value;
            foreach (var pair in source.m_Textures) m_Textures[pair.Key] = pair.Value;
            m_Keywords.UnionWith(source.m_Keywords);
        }

        internal override Object CloneAsset()
        {
            var copy = new Material();
            copy.CopyFrom(this);
            return copy;
        }
    }
}
