// Stand-in for TMPro.TMP_Text and TextMeshPro (TextMeshPro package): text, font size and materials kept; the rendered size is estimated.
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        private static readonly Regex s_RichTextTag = new Regex("<[^<>]*>");

        /// <summary>World size per font point of a TextMeshPro (3D text is a tenth of a unit per point).</summary>
        private const float UNITS_PER_POINT = 0.1f;
        private const float AVERAGE_ADVANCE_EM = 0.55f;

        [SerializeField] private string m_text = string.Empty;
        [SerializeField] private float m_fontSize = 36f;
        [SerializeField] private Material m_sharedMaterial;
        private Material m_fontMaterial;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value; }
        }

        public void SetText(string sourceText) => text = sourceText;

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }

        public Material fontSharedMaterial
        {
            get { return m_sharedMaterial; }
            set { m_sharedMaterial = value; }
        }

        /// <summary>Reading gives this text its own copy of the shared material (then shared by it); setting assigns the material as is.</summary>
        public Material fontMaterial
        {
            get
            {
                if (m_sharedMaterial == null) return null;
                if (!ReferenceEquals(m_fontMaterial, m_sharedMaterial))
                {
                    m_fontMaterial = Instantiate(m_sharedMaterial);
                    m_fontMaterial.name = m_sharedMaterial.name + " (Instance)";
                    m_sharedMaterial = m_fontMaterial;
                }
                return m_fontMaterial;
            }
            set { m_sharedMaterial = value; }
        }

        /// <summary>An estimate, as no glyphs are laid out: the longest line, rich-text tags left out, at an average advance of 0.55 em.</summary>
        public float renderedWidth
        {
            get
            {
                if (string.IsNullOrEmpty(m_text)) return 0f;
                int longest = 0;
                foreach (string line in s_RichTextTag.Replace(m_text, "").Split('\n'))
                {
                    if (line.Length > longest) longest = line.Length;
                }
                return longest * AVERAGE_ADVANCE_EM * m_fontSize * UNITS_PER_POINT;
            }
        }
    }

    public class TextMeshPro : TMP_Text
    {
    }
}
