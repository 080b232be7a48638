/*
 * Shrinks its own transform in x and y when the longest of its BoundedTexts exceeds a default
 * character count. EvolvePopup calls UpdateScale after rewriting its multiplier texts, and the
 * Inspector context menu can run it too.
 */
using UnityEngine;

namespace TelraTia.BBDrift.Character
{
    public class EvolveTextScaler : MonoBehaviour
    {
        //================================================================================
        // Variables
        //--------------------------------------------------------------------------------
        [SerializeField]
        private BoundedText[] m_Texts;
        [SerializeField]
        private int m_DefaultCharacterCount;
        [SerializeField]
        private float m_ScaleRatioPerExtraCharacter;
        private Vector3 m_Scale;
        //================================================================================
        // Updating
        //--------------------------------------------------------------------------------
        [ContextMenu("Update Scale")]
        public void UpdateScale()
        {
            CalculateScale();
            // CalculateScale always leaves z at 1, so only x and y change.
            transform.localScale = m_Scale;
        }
        //================================================================================
        // Calculation
        //--------------------------------------------------------------------------------
        private void CalculateScale()
        {
            int maxCharacterCount = GetMaxCharacterCount();
            // For example, with a default of 3, 0.1 per extra character and a longest text of 5,
            // two extra characters give (0.8, 0.8, 1).
            int charactersOverDefault = maxCharacterCount - m_DefaultCharacterCount;
            if (charactersOverDefault > 0)
            {
                float scaleRatio = 1f - charactersOverDefault * m_ScaleRatioPerExtraCharacter;
                m_Scale = new Vector3(scaleRatio, scaleRatio, 1f);
            }
            else
            {
                // Texts at or under the default length get full scale.
                m_Scale = Vector3.one;
            }
        }

        private int GetMaxCharacterCount()
        {
            // A missing array counts as length 0, which gives full scale; each entry and its
            // CurrentText must be non-null.
            if (m_Texts != null)
            {
                int charCount = 0;
                for (int i = 0; i < m_Texts.Length; ++i)
                {
                    if (m_Texts[i].CurrentText.Length > charCount)
                    {
                        charCount = m_Texts[i].CurrentText.Length;
                    }
                }

                return charCount;
            }


            return 0;
        }

    }
}
