/*
 * Drives one character card on the character select screen: it reads lock state and evolution
 * level from PlayerCarsDataManager and turns them into the card's level icon, back sprite,
 * level-badge scale and visibility. It also plays unlock or evolve timelines and toggles
 * charged-effect visuals. Start applies the saved state once, and callers re-run UpdateLevelVisual
 * or Unlock when progress changes. Lock state lives in m_IsLocked and decides whether
 * m_EvolveLevelAnchor is shown.
 */
using TelraTia.BBDrift.Configs;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Playables;

namespace TelraTia.BBDrift.Character
{
    public class CharacterPanel : MonoBehaviour
    {
        private static readonly Vector3 PUNCH_AMOUNT = new Vector3(2f, 2f, 0);
        private static readonly MinMaxFloat LEVEL_SCALE = new MinMaxFloat(1.0f, 1.2f);
        private const float PUNCH_SCALE_DURATION = 0.3f;
        private const int PUNCH_VIBRATO = 2;
        private const float PUNCH_ELASTICITY = 0.25f;
        private const int MAX_LEVEL = 11;

        [SerializeField]
        private CarUtilities.eCars m_Character;

        [SerializeField]
        private PlayableDirector m_TimelineDirector;

        [SerializeField]
        private PlayableAsset m_UnlockSequence;

        [Space]
        [SerializeField]
        private AlriLix m_EvolveLevel;

        [SerializeField]
        private AlriLix m_EvolveBack;

        [SerializeField]
        private Transform m_EvolveLevelAnchor;

        [SerializeField]
        private ChargedEffect m_ChargedEffect;

        /// <summary>
        /// Starts as locked until RefreshLockedState reads the real value from
        /// PlayerCarsDataManager.
        /// </summary>
        private bool m_IsLocked = true;
        /// <summary>
        /// Only x and y are overwritten in UpdateLevelAnchorScale, so z stays 1.
        /// </summary>
        private Vector3 m_EvolveLevelAnchorScale = Vector3.one;


        public CarUtilities.eCars Character { get { return m_Character; } }


        public bool IsLocked
        {
            get { return m_IsLocked; }
            set { m_IsLocked = value; }
        }


        public Vector3 EvolveLevelAnchorPosition
        {
            // Returns Vector3.zero when no anchor is assigned, rather than failing.
            get { return (m_EvolveLevelAnchor != null) ? m_EvolveLevelAnchor.position : Vector3.zero; }
        }


        public string RampName
        {
            get
            {
                string name = CarUtilities.CAR_TO_COLORAMP[this.Character];

                return name;
            }
        }


        private void Start()
        {
            RefreshLockedState();
            UpdateLevelVisual();
        }


        public void Unlock(PlayableDirector statDisplayDirector, PlayableAsset statDisplayUnlockSequence)
        {
            // Refreshing first shows the level anchor for a newly unlocked car before the unlock
            // timelines start.
            RefreshLockedState();

            Evolve(statDisplayDirector, statDisplayUnlockSequence);
        }


        public void Evolve(PlayableDirector statDisplayDirector, PlayableAsset statDisplayUnlockSequence)
        {
            // The stat display's sequence is started before this panel's own; PlaySequence skips
            // any pair with a null director or asset.
            PlaySequence(statDisplayDirector, statDisplayUnlockSequence);
            PlaySequence(m_TimelineDirector, m_UnlockSequence);
        }


        public void UpdateLevelVisual(bool animate = false)
        {
            if (m_EvolveLevel != null)
            {
                PlayerCarsDataManager pcdm = SingletonComponent<PlayerCarsDataManager>.Instance;
                int evolveLevel = pcdm.CurrentEvolutionLevel(m_Character);

                // Level icon visual
                m_EvolveLevel.SwitchSprite(string.Format("LV{0}_Grayscale", evolveLevel + 1));

                // Back of driving panel visual
                if (m_EvolveBack != null && CarUtilities.EVOLVE_BACK_SPRITE_NAMES != null &&
                    CarUtilities.EVOLVE_BACK_SPRITE_NAMES.Length > evolveLevel)
                {
                    string spriteName = CarUtilities.EVOLVE_BACK_SPRITE_NAMES[evolveLevel];
                    m_EvolveBack.SwitchSprite(spriteName);
                }

                UpdateLevelAnchorScale(evolveLevel);

                if (animate)
                {
                    // Force the locked state to be refreshed before animating
                    RefreshLockedState();

                    // Punch scale animation
                    m_EvolveLevelAnchor.DOPunchScale(PUNCH_AMOUNT, PUNCH_SCALE_DURATION, PUNCH_VIBRATO, PUNCH_ELASTICITY)
                    .onComplete = () => { UpdateLevelAnchorScale(evolveLevel); };
                }
                else
                {
                    // Without animation, the cached IsLocked is used as is, with no new lookup.
                    m_EvolveLevelAnchor.gameObject.SetActive(!this.IsLocked);
                }
            }
        }


        public void EnabledChargedEffect(bool enable)
        {
            if (m_ChargedEffect != null)
            {
                // The two paths differ: enabling turns on only the post-evolve effects, while
                // disabling turns off every sub-effect.
                if (enable)
                    m_ChargedEffect.SetPostEvolveEffectsEnabled(true);
                else
                    m_ChargedEffect.SetAllSubEffectsEnabled(false);
            }
        }


        public void EnabledReadyToEvolveEffect(bool enable)
        {
            if (m_ChargedEffect != null)
            {
                m_ChargedEffect.EnablePulse(enable);
                m_ChargedEffect.EnableHover(enable);
            }
        }


        ///////
        // Private Helpers
        

        private static void PlaySequence(PlayableDirector director, PlayableAsset sequence)
        {
            if ((director != null) && (sequence != null))
                director.Play(sequence);
        }


        private void RefreshLockedState()
        {
            PlayerCarsDataManager pcdm = SingletonComponent<PlayerCarsDataManager>.Instance;
            IsLocked = !pcdm.HasUnlockedCharacter(m_Character);
            m_EvolveLevelAnchor.gameObject.SetActive(!this.IsLocked);
        }


        private void UpdateLevelAnchorScale(int evolveLevel)
        {
            // Level 0 gives 0, and level 11 (MAX_LEVEL) gives 1. That fraction picks a scale
            // within LEVEL_SCALE's 1.0 to 1.2 range. For example, level 5 gives 5/11 ≈ 0.45.
            float animPercentage = evolveLevel / (float)MAX_LEVEL;
            float scale = LEVEL_SCALE.Lerp(animPercentage);
            m_EvolveLevelAnchorScale.x = scale;
            m_EvolveLevelAnchorScale.y = scale;
            m_EvolveLevelAnchor.transform.localScale = m_EvolveLevelAnchorScale;
        }
    }
}
