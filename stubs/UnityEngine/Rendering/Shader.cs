// Stand-in for UnityEngine.Shader (Unity engine): a named shader; Find returns one shader object per name.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_ByName = new Dictionary<string, Shader>();

        internal Shader(string shaderName)
        {
            m_Name = shaderName;
        }

        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (!s_ByName.TryGetValue(name, out Shader shader) || IsNull(shader))
            {
                shader = new Shader(name);
                s_ByName[name] = shader;
            }
            return shader;
        }
    }
}
