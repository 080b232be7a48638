// Stand-in for UnityEngine.Gradient, GradientColorKey and GradientAlphaKey (Unity engine): real blending of the keys.
using System;
using System.Linq;

namespace UnityEngine
{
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

    [Serializable]
    public class Gradient
    {
        [SerializeField] private GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] private GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])m_ColorKeys.Clone(); }
            set { m_ColorKeys = (GradientColorKey[])value.Clone(); }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); }
            set { m_AlphaKeys = (GradientAlphaKey[])value.Clone(); }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        /// <summary>The colour at a time in [0, 1]: keys blended linearly, clamped to the first and last key.</summary>
        public Color Evaluate(float time)
        {
            Color color = Color.white;
            if (m_ColorKeys.Length > 0)
            {
                GradientColorKey[] keys = Sorted(m_ColorKeys, k => k.time);
                Blend(keys.Length, i => keys[i].time, time, out int from, out int to, out float t);
                color = Color.LerpUnclamped(keys[from].color, keys[to].color, t);
            }
            float alpha = 1f;
            if (m_AlphaKeys.Length > 0)
            {
                GradientAlphaKey[] keys = Sorted(m_AlphaKeys, k => k.time);
                Blend(keys.Length, i => keys[i].time, time, out int from, out int to, out float t);
                alpha = Mathf.LerpUnclamped(keys[from].alpha, keys[to].alpha, t);
            }
            color.a = alpha;
            return color;
        }

        private static T[] Sorted<T>(T[] keys, Func<T, float> time) => keys.OrderBy(time).ToArray();

        // Finds the two keys around the time and the fraction between them.
        private static void Blend(int count, Func<int, float> keyTime, float time, out int from, out int to, out float t)
        {
            from = to = 0;
            t = 0f;
            if (time <= keyTime(0)) return;
            from = to = count - 1;
            if (time >= keyTime(count - 1)) return;
            for (int i = 0; i < count - 1; i++)
            {
                if (time < keyTime(i + 1))
                {
                    from = i;
                    to = i + 1;
                    float span = keyTime(to) - keyTime(from);
                    t = span > 0f ? (time - keyTime(from)) / span : 1f;
                    return;
                }
            }
        }
    }
}
