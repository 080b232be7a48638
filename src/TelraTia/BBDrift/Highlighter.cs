/*
 * Pulls chosen transforms in front of a touch-blocking overlay and later puts them back. It moves
 * each one to a z just below the blocker's z and remembers the original z so it can be restored. A
 * tap on the blocker, or on override blockers, while a highlighted FTUX button is set starts a
 * timed circle transition centred on that button's hint anchor. When the timer ends, the screen is
 * shown again. The state field keeps a second tap from restarting the animation while it runs.
 */
using TelraTia.BBDrift.Common;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using TelraTia.BBDrift.GameScene;

namespace TelraTia.BBDrift
{
    public class Highlighter : MonoBehaviour
    {
        /// <summary>
        /// Highlighted objects sit 3 units lower in z than the blocker. For example, a blocker at z
        /// = 0 with zOffset 1 places the object at -2.
        /// </summary>
        const float Z_DEPTH_DIFFERENCE_FOR_HIGHLIGHT = -3;
        const float CIRCLE_TRANSITION_ALPHA = .6f;
        [SerializeField]
        Transform m_TouchBlocker;

        float GetPositionForHighlight
        {
            get
            {
                return m_TouchBlocker.position.z + Z_DEPTH_DIFFERENCE_FOR_HIGHLIGHT;
            }
        }

        [SerializeField]
        UIButton m_BlockerButton;

        [SerializeField]
        float m_EmphasisDuration;

        [SerializeField]
        CircleTransitionManager m_CircleTransition;
        FTUXUIButton m_FTUXButton;
        CircleTransitionManager.Parameters m_CircleParameters = new CircleTransitionManager.Parameters();

        BBDriftTimer m_EmphasisHintTimer = new BBDriftTimer(0, true);

        /// <summary>
        /// Keyed by the highlighted transform. The Vector2 holds the original z in x and the
        /// requested zOffset in y.
        /// </summary>
        Dictionary<Transform, Vector2> m_HighlightedTransforms = new Dictionary<Transform, Vector2>();
        HighlighterState m_State = HighlighterState.READY;

        /// <summary>
        /// Setting this changes only the field; it does not start or stop the circle transition.
        /// </summary>
        public HighlighterState State
        {
            get
            {
                return m_State;
            }

            set
            {
                m_State = value;
            }
        }
        System.Action m_OnEmphasisDone;
        /// <summary>
        /// The replacement blockers passed to OverrideTouchBlocker; null while the default blocker
        /// is in use.
        /// </summary>
        UIButton[] m_OverrideButtonBlockers;

        /// <summary>
        /// The overlay starts hidden and is turned on by the first Highlight.
        /// </summary>
        void Awake()
        {
            m_TouchBlocker.gameObject.SetActive(false);
            m_BlockerButton.ButtonFiredResponse += IncorrectTap;
            ServiceLocator.RegisterHighlighter(this);
            m_EmphasisHintTimer.m_OnDone += OnEmphasisDone;
        }

        void Update()
        {
            m_EmphasisHintTimer.Update();
            // Revert Highlights for any that have moved elsewhere
            foreach (Transform go in m_HighlightedTransforms.Where(x => x.Key != null && x.Key.position.z != (GetPositionForHighlight + x.Value.y)).Select(x => x.Key))
            {
                if (go != null)
                {
                    // Only positions change inside the loop. The dictionary itself is not
                    // modified, which the lazy Where query enumerating it needs.
                    go.position = new Vector3(go.position.x, go.position.y, GetPositionForHighlight + m_HighlightedTransforms[go].y);
                }
            }
        }

        /// <summary>
        /// Clearing on destroy puts every highlighted object back to its original z.
        /// </summary>
        void OnDestroy()
        {
            m_BlockerButton.ButtonFiredResponse -= IncorrectTap;
            ServiceLocator.UnRegisterHighlighter(this);
            m_EmphasisHintTimer.m_OnDone -= OnEmphasisDone;
            ClearHighlights();
        }

        /// <summary>
        /// Highlighting a target that is already in the dictionary only logs a warning. A new
        /// target records its original z and offset, moves forward and turns the overlay on. If the
        /// target or a child has an FTUXUIButton, that button becomes the hint button, replacing
        /// any earlier one.
        /// </summary>
        public void Highlight(Transform target, bool isHighlighted = true, float zOffset = 0f)
        {
            if (isHighlighted)      // Highlight Gameobject
            {
                if (!m_HighlightedTransforms.ContainsKey(target))
                {
                    m_HighlightedTransforms.Add(target, new Vector2(target.position.z, zOffset));
                    target.position = new Vector3(target.position.x, target.position.y, GetPositionForHighlight + zOffset);
                    m_TouchBlocker.gameObject.SetActive(true);
                    FTUXUIButton ftuxButton = target.GetComponentInChildren<FTUXUIButton>();
                    if (ftuxButton != null)
                    {
                        SetupButtonHint(ftuxButton);
                    }
                }
                else
                {
                    Debudge.LogWarning("Already Highlighted");
                }
            }
            else           // Un-Highlight Gameobject
            {
                if (m_HighlightedTransforms.ContainsKey(target))
                {
                    // A destroyed object still used as a key compares equal to null in Unity. Its
                    // position is skipped, but its entry is still removed.
                    if (target != null)
                    {
                        target.position = new Vector3(target.position.x, target.position.y, m_HighlightedTransforms[target].x);
                    }
                    m_HighlightedTransforms.Remove(target);

                    // Cancels a running emphasis by showing the screen again with the same circle
                    // parameters.
                    if (m_State == HighlighterState.ANIMATING)
                    {
                        m_State = HighlighterState.READY;
                        m_CircleTransition.ShowScreen(m_CircleParameters, null);
                    }
                }
                else
                {
                    Debudge.LogWarning("Not Highlighted");
                }

                // The overlay is hidden once nothing is highlighted, even when the un-highlight
                // call found no matching target.
                if (m_HighlightedTransforms.Count == 0)
                {
                    m_TouchBlocker.gameObject.SetActive(false);
                }
            }
        }

        public void ClearHighlights()
        {
            ResetBlocker();

            // With nothing highlighted, the loop below never runs, so the overlay is hidden here
            // instead.
            if (m_HighlightedTransforms.Count == 0) // Nothing is highlighted so let's hide the lot
            {
                SetOverlay(false);
            }

            // Each un-highlight call removes the first key, so the count drops by one each pass.
            while (m_HighlightedTransforms.Count != 0)
            {
                Highlight(m_HighlightedTransforms.First().Key, false);
            }

            m_EmphasisHintTimer.Stop();
            if (m_FTUXButton != null)
            {
                m_FTUXButton.EnableFtuxAsset(false);
                m_FTUXButton = null;
            }

            if (m_State == HighlighterState.ANIMATING)
            {
                m_CircleTransition.ShowScreen(m_CircleParameters, null);
            }
            m_State = HighlighterState.READY;
        }

        /// <summary>
        /// A null or empty array does nothing. Each override gets -= then +=, so it holds one
        /// IncorrectTap subscription even if it was passed before.
        /// </summary>
        public void OverrideTouchBlocker(UIButton[] blockers)
        {
            if (blockers != null && blockers.Length > 0)
            {
                m_BlockerButton.ButtonUpResponse -= IncorrectTap;
                m_BlockerButton.gameObject.SetActive(false);
                m_OverrideButtonBlockers = blockers;
                for (int i = 0; i < m_OverrideButtonBlockers.Length; i++)
                {
                    m_OverrideButtonBlockers[i].ButtonFiredResponse -= IncorrectTap;
                    m_OverrideButtonBlockers[i].ButtonFiredResponse += IncorrectTap;
                    m_OverrideButtonBlockers[i].gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Does nothing unless overrides are active. The default blocker is given -= then += so it
        /// ends up with exactly one IncorrectTap subscription.
        /// </summary>
        public void ResetBlocker()
        {
            if (m_OverrideButtonBlockers != null && m_OverrideButtonBlockers.Length > 0)
            {
                m_BlockerButton.ButtonFiredResponse -= IncorrectTap;
                m_BlockerButton.ButtonFiredResponse += IncorrectTap;
                m_BlockerButton.gameObject.SetActive(true);

                for (int i = 0; i < m_OverrideButtonBlockers.Length; i++)
                {
                    m_OverrideButtonBlockers[i].ButtonFiredResponse -= IncorrectTap;
                    m_OverrideButtonBlockers[i].gameObject.SetActive(false);
                }

                m_OverrideButtonBlockers = null;
            }
        }

        public void SetOverlay(bool active)
        {
            m_TouchBlocker.gameObject.SetActive(active);
        }

        /// <summary>
        /// Moves the highlighter's own transform to the world origin.
        /// </summary>
        public void ResetCoverage()
        {
            transform.position = Vector3.zero;
        }

        void SetupButtonHint(FTUXUIButton button)
        {
            m_FTUXButton = button;
            m_FTUXButton.EnableFtuxAsset(true);
        }

        /// <summary>
        /// Runs only when READY and a hint button exists, so taps during an animation are ignored.
        /// It starts the timer for m_EmphasisDuration and hides the screen around the button's hint
        /// anchor, using that button's radius and an alpha of 0.6.
        /// </summary>
        void IncorrectTap()
        {
            if (m_State == HighlighterState.READY && m_FTUXButton != null)
            {
                m_State = HighlighterState.ANIMATING;
                m_EmphasisHintTimer.Start(m_EmphasisDuration);
                m_CircleParameters.Origin = m_FTUXButton.HintAnchor.position;
                m_CircleParameters.Radius = m_FTUXButton.HintRadius;
                m_CircleParameters.Alpha = CIRCLE_TRANSITION_ALPHA;
                m_CircleTransition.HideScreen(m_CircleParameters, null);
            }
        }

        /// <summary>
        /// Runs when the timer finishes. It returns to READY and reverses the transition with the
        /// same parameters.
        /// </summary>
        void OnEmphasisDone()
        {
            m_State = HighlighterState.READY;
            m_CircleTransition.ShowScreen(m_CircleParameters, null);
        }

        public enum HighlighterState
        {
            READY,
            ANIMATING,
            HIGHLIGHT_DISABLED
        }
    }
}
