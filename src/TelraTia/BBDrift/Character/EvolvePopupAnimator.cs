/*
 * Plays the evolve popup's open, close and evolve timelines on a PlayableDirector and reports the
 * end of each one through a one-shot callback. The end is detected in Update when the serialized
 * m_AnimationRatio changes and reaches 1. Nothing in this class raises that value, so it has to be
 * written from outside through its serialized field. Opening turns fade effects off and pulses on
 * at the end; closing turns pulses off and fades on at the end, while the evolve close only turns
 * pulses off.
 */
using System;

using UnityEngine;
using UnityEngine.Playables;

using VUtilities = TelraTia.BBDrift.Utilities;
namespace TelraTia.BBDrift.Character
{
    public class EvolvePopupAnimator : MonoBehaviour
    {


        //================================================================================
        // Variables
        //--------------------------------------------------------------------------------
        [SerializeField]
        private PlayableDirector m_Director;
        [SerializeField]
        private PlayableAsset m_OpenSequence;
        [SerializeField]
        private PlayableAsset m_CloseSequence;
        [SerializeField]
        private PlayableAsset m_EvolveSequence;
        [Space]
        [SerializeField]
        private VUtilities.ScrollerUtilities.ScrollItemFade[] m_ScrollItemFades;
        [SerializeField]
        private VUtilities.Animations.PulseAlpha[] m_Pulses;
        /// <summary>
        /// Callbacks for the sequence that is playing now; each Open or Close call replaces them,
        /// so callbacks from an unfinished earlier sequence are dropped.
        /// </summary>
        private event Action m_OnAnimationDone;
        [Space]
        [SerializeField, Range(0f, 1f)]
        private float m_AnimationRatio;
        /// <summary>
        /// Last frame's ratio, so a value that stays at 1 does not end the animation again on later
        /// frames.
        /// </summary>
        private float m_PreviousAnimationRatio;
        private bool m_IsAnimating;

        //================================================================================
        // Properties
        //--------------------------------------------------------------------------------
        public bool IsAnimating { get { return m_IsAnimating; } }
        //================================================================================
        // Updating
        //--------------------------------------------------------------------------------
        private void Update()
        {
            if (m_IsAnimating)
            {
                if (m_AnimationRatio != m_PreviousAnimationRatio)
                {
                    // For example, 0.8 on one frame and 1 on the next ends the animation once; on
                    // the frame after that the value is unchanged and nothing happens.
                    if (m_AnimationRatio >= 1f)
                    {
                        AnimationDone();
                    }
                }
            }
            else
            {
                // While idle the ratio is held at 0, so a leftover 1 cannot count as the end of
                // the next sequence.
                m_AnimationRatio = 0f;
            }


            m_PreviousAnimationRatio = m_AnimationRatio;
        }
        //================================================================================
        // Animation Control
        //--------------------------------------------------------------------------------
        public void OpenPopup(Action onDone = null)
        {
            m_OnAnimationDone = null;
            m_OnAnimationDone += EnablePulses;
            // Adding a null onDone leaves the delegate unchanged, so the argument is optional.
            m_OnAnimationDone += onDone;

            // Fades stay off while the popup is open, and EnablePulses runs once the open sequence
            // ends.
            DisableFades();
            PlaySequence(m_OpenSequence);
        }

        public void ClosePopup(Action onDone = null)
        {
            m_OnAnimationDone = null;
            m_OnAnimationDone += EnableFades;
            m_OnAnimationDone += onDone;

            // Pulses go off immediately, and fades come back through the callback when the close
            // ends.
            DisablePulses();
            PlaySequence(m_CloseSequence);
        }

        public void ClosePopupForEvolve(Action onDone = null)
        {
            // Nothing is re-enabled after the evolve sequence, so pulses and fades stay as they
            // are.
            m_OnAnimationDone = null;
            m_OnAnimationDone += onDone;

            DisablePulses();
            PlaySequence(m_EvolveSequence);
        }
        //================================================================================
        // Show / Hide Elements
        //--------------------------------------------------------------------------------
        public void EnablePulses()
        {
            SetPulsesEnabled(true);
        }

        public void DisablePulses()
        {
            SetPulsesEnabled(false);
        }

        public void EnableFades()
        {
            SetFadesEnabled(true);
        }

        public void DisableFades()
        {
            SetFadesEnabled(false);
        }
        //================================================================================
        // Sequence Playback
        //--------------------------------------------------------------------------------
        private void PlaySequence(PlayableAsset sequence)
        {
            // Without a director or sequence, the callbacks fire synchronously before this call
            // returns.
            if (m_Director != null && sequence != null)
            {
                m_IsAnimating = true;
                m_Director.Play(sequence);
            }
            else
            {
                AnimationDone();
            }
        }

        private void AnimationDone()
        {
            m_IsAnimating = false;
            if (m_OnAnimationDone != null)
            {
                // The delegate is copied and cleared before it is invoked, so a callback that
                // starts another sequence keeps that sequence's new callbacks.
                Action onDone = m_OnAnimationDone;
                m_OnAnimationDone = null;
                onDone.Invoke();
            }
        }
        //================================================================================
        // Pule Control
        //--------------------------------------------------------------------------------
        private void SetPulsesEnabled(bool enable)
        {
            // A missing array is skipped; the same holds for the fade array below.
            if (m_Pulses != null)
            {
                for (int i = 0; i < m_Pulses.Length; ++i)
                {
                    m_Pulses[i].IsEnabled = enable;
                }
            }
        }
        //================================================================================
        // Fade Control
        //--------------------------------------------------------------------------------
        private void SetFadesEnabled(bool enable)
        {
            if (m_ScrollItemFades != null)
            {
                for (int i = 0; i < m_ScrollItemFades.Length; ++i)
                {
                    m_ScrollItemFades[i].IsEnabled = enable;
                }
            }
        }
    }
}
