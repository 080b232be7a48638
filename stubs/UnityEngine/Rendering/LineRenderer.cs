// Stand-in for UnityEngine.LineRenderer (Unity engine): positions, widths and colours kept; nothing is drawn.
using System;

namespace UnityEngine
{
    public class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] m_Positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };
        [SerializeField] private float m_WidthMultiplier = 1f;
        [SerializeField] private AnimationCurve m_WidthCurve = new AnimationCurve(new Keyframe(0f, 1f));
        [SerializeField] private Gradient m_ColorGradient = new Gradient();
        [SerializeField] private bool m_UseWorldSpace = true;
        [SerializeField] private int m_NumCornerVertices;
        [SerializeField] private int m_NumCapVertices;

        /// <summary>Setting the count keeps the existing positions; new ones are zero.</summary>
        public int positionCount
        {
            get { return m_Positions.Length; }
            set { Array.Resize(ref m_Positions, Mathf.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;

        public Vector3 GetPosition(int index) => m_Positions[index];

        /// <summary>Sets the first positions (as many as both the array and positionCount hold).</summary>
        public void SetPositions(Vector3[] positions) => Array.Copy(positions, m_Positions, Mathf.Min(positions.Length, m_Positions.Length));

        /// <summary>Copies the positions into the array; returns how many were copied.</summary>
        public int GetPositions(Vector3[] positions)
        {
            int count = Mathf.Min(positions.Length, m_Positions.Length);
            Array.Copy(m_Positions, positions, count);
            return count;
        }

        public float widthMultiplier
        {
            get { return m_WidthMultiplier; }
            set { m_WidthMultiplier = value; }
        }

        /// <summary>A copy of the curve, as Unity: changes reach the line only when the curve is set back.</summary>
        public AnimationCurve widthCurve
        {
            get { return new AnimationCurve(m_WidthCurve.keys); }
            set { m_WidthCurve = new AnimationCurve(value.keys); }
        }

        /// <summary>A copy of the gradient, as Unity: changes reach the line only when the gradient is set back.</summary>
        public Gradient colorGradient
        {
            get { return CopyOf(m_ColorGradient); }
            set { m_ColorGradient = CopyOf(value); }
        }

        /// <summary>The colour of the gradient's first keys.</summary>
        public Color startColor
        {
            get { return KeyColor(0); }
            set { SetKeyColor(0, value); }
        }

        /// <summary>The colour of the gradient's last keys.</summary>
        public Color endColor
        {
            get { return KeyColor(-1); }
            set { SetKeyColor(-1, value); }
        }

        public bool useWorldSpace
        {
            get { return m_UseWorldSpace; }
            set { m_UseWorldSpace = value; }
        }

        public int numCornerVertices
        {
            get { return m_NumCornerVertices; }
            set { m_NumCornerVertices = value; }
        }

        public int numCapVertices
        {
            get { return m_NumCapVertices; }
            set { m_NumCapVertices = value; }
        }

        private static Gradient CopyOf(Gradient source)
        {
            var copy = new Gradient();
            copy.SetKeys(source.colorKeys, source.alphaKeys);
            return copy;
        }

        // index 0 is the first key, -1 the last.
        private Color KeyColor(int index)
        {
            GradientColorKey[] colors = m_ColorGradient.colorKeys;
            GradientAlphaKey[] alphas = m_ColorGradient.alphaKeys;
            Color c = colors.Length > 0 ? colors[index < 0 ? colors.Length - 1 : index].color : Color.white;
            c.a = alphas.Length > 0 ? alphas[index < 0 ? alphas.Length - 1 : index].alpha : 1f;
            return c;
        }

        private void SetKeyColor(int index, Color color)
        {
            GradientColorKey[] colors = m_ColorGradient.colorKeys;
            GradientAlphaKey[] alphas = m_ColorGradient.alphaKeys;
            if (colors.Length == 0) colors = new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
            if (alphas.Length == 0) alphas = new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
            int c = index < 0 ? colors.Length - 1 : index, a = index < 0 ? alphas.Length - 1 : index;
            colors[c].color = new Color(color.r, color.g, color.b, 1f);
            alphas[a].alpha = color.a;
            m_ColorGradient.SetKeys(colors, alphas);
        }
    }
}
