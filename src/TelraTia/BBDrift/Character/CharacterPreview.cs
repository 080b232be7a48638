/*
 * Shows one borrowed CarContext under a scaling anchor and keeps it switching between car and
 * robot forms. SetCharacter swaps the borrowed context through CharacterContextLoader and starts
 * the first toggle. Each transformation's completion callback starts a three-second timer, and the
 * timer's done event toggles again, so the cycle continues for as long as Update drives the timer.
 * While each transformation plays, the context anchor is tweened with DOTween to 1.25 for car form
 * or 0.9 for robot form over 1.5 seconds.
 */
using DG.Tweening;
using UnityEngine;

namespace TelraTia.BBDrift.Character
{
    public class CharacterPreview : MonoBehaviour
    {
        /// <summary>
        /// Seconds to wait after a transformation completes before the next toggle.
        /// </summary>
        private const float STATE_DELAY = 3f;
        private const float CAR_SCALE = 1.25f;
        private const float ROBOT_SCALE = 0.9f;
        private const float SCALE_TRANSFORMATION_TIME = 1.5f;
        //================================================================================
        // Variables
        //--------------------------------------------------------------------------------
        [SerializeField]
        private Transform m_ContextAnchor;
        [SerializeField]
        private Transform m_ScalingAnchor;
        private TelraTia.BBDrift.GameScene.CarContext m_CarContext;
        private CharacterContextLoader m_Loader;
        /// <summary>
        /// Started only from OnStateChanged; its done event is wired to ToggleState in Awake and
        /// removed in OnDestroy.
        /// </summary>
        private Timer m_StateTimer = new Timer(STATE_DELAY, false);
        //================================================================================
        // Properties
        //--------------------------------------------------------------------------------
        private CharacterContextLoader Loader
        {
            get
            {
                // The loader singleton is looked up lazily and fetched again if the cached
                // reference compares as null.
                if (m_Loader == null)
                {
                    m_Loader = CharacterContextLoader.Instance;
                }

                return m_Loader;
            }

        }
        //================================================================================
        // Initialization
        //--------------------------------------------------------------------------------
        void Awake()
        {
            m_StateTimer.m_OnDone += ToggleState;
        }

        void Update()
        {
            // The timer advances only through this Update, so the car and robot cycle pauses while
            // this component is not updating.
            m_StateTimer.Update();
        }

        private void OnDestroy()
        {
            m_StateTimer.m_OnDone -= ToggleState;
        }
        //================================================================================
        // Switch Characters
        //--------------------------------------------------------------------------------
        public void SetCharacter(CarUtilities.eCars character)
        {
            // Every loaded context is sent back toward car form before the swap, including the one
            // about to be borrowed.
            Loader.ResetContextsToCar();
            if (m_CarContext != null)
            {
                // The previous context is parked back at the loader's anchor before a new one is
                // taken.
                Loader.ReturnContext(m_CarContext);
            }
            // This may be null for an unlocked car or before the loader finishes; the preview then
            // stays empty and ToggleState does nothing.
            m_CarContext = Loader.GetContext(character);
            if (m_CarContext != null)
            {
                m_CarContext.transform.parent = m_ScalingAnchor;
                m_CarContext.transform.localPosition = Vector3.zero;
                // Local scale is reset to one because the visible size comes from the tween on
                // m_ContextAnchor.
                m_CarContext.transform.localScale = Vector3.one;
            }
            // Starts the toggle cycle right away instead of waiting for the timer.
            ToggleState();
        }

        public void ReturnCharacterPreview()
        {
            // The reference is kept after returning the context, so a later SetCharacter hands it
            // back to the loader again.
            if (m_CarContext != null)
            {
                Loader.ReturnContext(m_CarContext);
            }
        }
        //================================================================================
        // State Handling
        //--------------------------------------------------------------------------------
        private void ToggleState()
        {
            if (m_CarContext != null)
            {
                if (m_CarContext.IsRobot)
                {
                    GoToCar();
                }
                else
                {
                    GoToRobot();
                }
            }
        }

        private void OnStateChanged()
        {
            // Runs when a transformation reports completion, so the three-second pause counts from
            // the end of each animation.
            m_StateTimer.Start();
        }

        private void GoToCar()
        {
            if (m_CarContext != null)
            {
                m_CarContext.GoToCar(OnStateChanged);
                // The scale tween starts at the same time as the transformation, for example
                // reaching (1.25, 1.25, 1.25) after 1.5 seconds.
                m_ContextAnchor.DOScale(CAR_SCALE * Vector3.one, SCALE_TRANSFORMATION_TIME);
            }
        }

        private void GoToRobot()
        {
            if (m_CarContext != null)
            {
                m_CarContext.GoToRobot(OnStateChanged);
                m_ContextAnchor.DOScale(ROBOT_SCALE * Vector3.one, SCALE_TRANSFORMATION_TIME);
            }
        }
    }
}
