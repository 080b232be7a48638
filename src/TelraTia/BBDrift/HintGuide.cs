using TelraTia.BBDrift.Character;
using UnityEngine;

namespace TelraTia.BBDrift
{
    /// <summary>
    /// The hints of the character-select screen. A button hint plays for the character in focus when it starts, and
    /// shows only while that character is in focus again (SetHint tells which one is). It also finds a character's
    /// place in the character scroller.
    /// </summary>
    public class HintGuide : MonoBehaviour
    {
        public enum eHintButton
        {
            Action
        }

        #region Variables

        [SerializeField]
        private ScrollData m_CharacterScrollData;

        [Tooltip("The hint object of each button, in the order of eHintButton.")]
        [SerializeField]
        private GameObject[] m_ButtonHints = new GameObject[0];

        private bool[] m_IsPlaying;
        private CarUtilities.eCars m_FocusedCharacter;
        private CarUtilities.eCars m_HintedCharacter;

        #endregion

        #region Public Methods

        /// <summary>
        /// The index of the character's item in the scroller, moved by offset.
        /// </summary>
        public int GetCharacterScrollerIndex(CarUtilities.eCars character, int offset = 0)
        {
            int index = m_CharacterScrollData.ComponentList.FindIndex(
                item => item.GetComponentInChildren<CharacterPanel>(true).Character == character);
            return index + offset;
        }

        /// <summary>
        /// Tells the guide which character is now in focus.
        /// </summary>
        public void SetHint(CarUtilities.eCars character)
        {
            m_FocusedCharacter = character;
            RefreshHints();
        }

        public void PlayHint(eHintButton button)
        {
            m_HintedCharacter = m_FocusedCharacter;
            PlayingHints[(int)button] = true;
            RefreshHints();
        }

        public void StopAllHint()
        {
            for (int i = 0; i < PlayingHints.Length; i++)
            {
                PlayingHints[i] = false;
            }
            RefreshHints();
        }

        #endregion

        #region Private Methods

        private bool[] PlayingHints
        {
            get
            {
                if (m_IsPlaying == null)
                {
                    m_IsPlaying = new bool[m_ButtonHints.Length];
                }
                return m_IsPlaying;
            }
        }

        private void RefreshHints()
        {
            for (int i = 0; i < m_ButtonHints.Length; i++)
            {
                m_ButtonHints[i].SetActive(PlayingHints[i] && m_FocusedCharacter == m_HintedCharacter);
            }
        }

        #endregion
    }
}
