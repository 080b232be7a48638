using TelraTia.BBDrift.TextUtilities;
using UnityEngine;
using UnityEngine.Playables;

namespace TelraTia.BBDrift
{
    /// <summary>
    /// This is to show the narrative for the FTUX.
    /// </summary>
    public class NarrativePopupView : View
    {
        /// <summary>
        /// Playback pauses at 2.5s until Skip. Skip jumps to 3.75s, so the span from 2.5s to 3.75s
        /// is never played.
        /// </summary>
        private const float CUTOFF_TIME     = 2.5f;
        private const float OUTRO_START_TIME = 3.75f;

        [SerializeField] private PlayableDirector m_Director;
        [SerializeField] private UIButton m_SkipButton;
        [SerializeField] private TextOutline[] m_Glows;

        private bool m_IsWaitingForUserInput;
        private bool m_IsDoingOutro;

        protected override void Awake()
        {
            base.Awake();
            m_SkipButton.ButtonFiredResponse += Skip;
            // The back button is routed to Skip, so it too only acts during the pause. It is
            // cleared on close.
            FlowManager.Instance.OnBackButtonPressed = Skip;
            foreach (TextOutline textOutline in m_Glows)
            {
                textOutline.Initialize();
            }
            
            // Needed to prepare animation
            m_Director.timeUpdateMode = DirectorUpdateMode.Manual;
            // In manual mode the director advances only when Update sets time and calls Evaluate.
            // Evaluating at 0 shows the first frame before opening.
            m_Director.time = 0;
            m_Director.Evaluate();
        }

        // Need to update the time ourselves, to have a pause at the
        // the setup part, before doing the rest
        private void Update() 
        {
            // Pause moves the state off Playing, so time stops advancing until Resume.
            if (m_Director.state == PlayState.Playing)
            {
                //increment time by a customizable amount, in this case delta time.
                m_Director.time += UnityEngine.Time.deltaTime;
                m_Director.Evaluate();

                // m_IsDoingOutro prevents a second pause once playback resumes past the cutoff.
                if (m_Director.time >= CUTOFF_TIME && !m_IsWaitingForUserInput && !m_IsDoingOutro)
                {
                    m_IsWaitingForUserInput = true;
                    m_Director.Pause();
                    // Clamped back to the cutoff because a frame's deltaTime can overshoot it.
                    m_Director.time = CUTOFF_TIME;
                }
                else if (m_Director.time >= m_Director.duration)
                {
                    // The narrative counts as seen only when the timeline reaches its end.
                    SaveManager.Instance.FTUXHasSeenNarrative = true;
                    m_Director.Stop();
                    FlowManager.Instance.TriggerAction("CLOSE");
                }
            }
        }

        protected override void OnViewOpened()
        {
            base.OnViewOpened();

            m_Director.Play();
        }

        private void Skip()
        {
            // We are only interested in skipping if we are at the pause we want to have
            if (m_IsWaitingForUserInput)
            {
                m_IsDoingOutro = true;
                m_IsWaitingForUserInput = false;
                m_Director.time = OUTRO_START_TIME;
                m_Director.Resume();
            }
        }

        protected override void OnViewClosed()
        {
            base.OnViewClosed();
            FlowManager.Instance.OnBackButtonPressed = null;
        }
    }
}
