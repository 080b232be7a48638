/*
 * Draws trails behind a set of LineRenderers by sampling each renderer's own transform position
 * into a fixed-length history and pushing that history back into the renderer. Init must run
 * first. It subscribes to world shifts, fills one history list per renderer with the current
 * position and sets each renderer's point count. LateUpdate does nothing until both Init and Show
 * have run. Show and ResetLines collapse every trail onto the current position so no segment
 * stretches back to a stale point. Hide only deactivates the renderers. A world shift offsets the
 * points each renderer currently holds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.BBDrift.Common
{
    public class SpeedLine : MonoBehaviour
    {
        [SerializeField]
        protected List<LineRenderer> m_LineRenderers = new List<LineRenderer>();
        [SerializeField]
        protected int m_MaxNumberOfPositionsPerLines = 20;
        [SerializeField]
        protected float m_CapturePositionRate = 0.02f;

        /// <summary>
        /// Time gathered since the last capture; the remainder carries over between frames.
        /// </summary>
        private float m_CaptureDelta = 0f;
        private List<List<Vector3>> m_Positions = new List<List<Vector3>>();
        private bool m_Initialized = false;
        private bool m_IsShowing = false;

        public void LateUpdate()
        {
            if (m_Initialized && m_IsShowing)
            {
                m_CaptureDelta += Time.deltaTime;
                // Subtracting the rate instead of zeroing keeps the leftover time. For example,
                // with a rate of 0.02 and 0.025 accumulated, one capture runs and 0.005 remains.
                // At most one capture runs per frame, even when the accumulated time spans several
                // rates.
                if (m_CaptureDelta >= m_CapturePositionRate)
                {
                    m_CaptureDelta -= m_CapturePositionRate;
                    CapturePosition();
                }
            }
        }

        public void Init()
        {
            // Keeps drawn trails aligned when the world is moved under them.
            InGameServiceLocator.Instance.GetService<TelraTia.BBDrift.GameScene.WorldShifter>().OnWorldShifted += OnShift;
            m_Positions.Clear();
            for (int counter = 0; counter < m_LineRenderers.Count; counter++)
            {
                // Each history starts with m_MaxNumberOfPositionsPerLines copies of the current
                // position, so CapturePosition always has an entry to drop.
                m_Positions.Add(new List<Vector3>(m_MaxNumberOfPositionsPerLines));
                for (int posCnt = 0; posCnt < m_MaxNumberOfPositionsPerLines; posCnt++)
                {
                    m_Positions[counter].Add(m_LineRenderers[counter].transform.position);
                }
                // The point count must match the history length, because SetPositions is given the
                // whole list as an array.
                m_LineRenderers[counter].positionCount = m_MaxNumberOfPositionsPerLines;
                m_LineRenderers[counter].SetPositions(m_Positions[counter].ToArray());
            }

            m_Initialized = true;
        }

        public void Show()
        {
            if (!m_IsShowing)
            {
                for (int counter = 0; counter < m_LineRenderers.Count; counter++)
                {
                    // Rebuilt before the renderer is reactivated, so a trail does not jump from
                    // where it was hidden to where it is now.
                    m_Positions[counter].Clear();
                    for (int posCnt = 0; posCnt < m_MaxNumberOfPositionsPerLines; posCnt++)
                    {
                        m_Positions[counter].Add(m_LineRenderers[counter].transform.position);
                    }
                    m_LineRenderers[counter].SetPositions(m_Positions[counter].ToArray());
                    m_LineRenderers[counter].gameObject.SetActive(true);
                }

                m_IsShowing = true;
            }
        }

        public void Hide()
        {
            if (m_IsShowing)
            {
                for (int counter = 0; counter < m_LineRenderers.Count; counter++)
                {
                    m_LineRenderers[counter].gameObject.SetActive(false);
                }

                m_IsShowing = false;
            }
        }

        public void ResetLines()
        {
            for (int counter = 0; counter < m_LineRenderers.Count; counter++)
            {
                m_Positions[counter].Clear();
                for (int posCnt = 0; posCnt < m_MaxNumberOfPositionsPerLines; posCnt++)
                {
                    m_Positions[counter].Add(m_LineRenderers[counter].transform.position);
                }
                m_LineRenderers[counter].SetPositions(m_Positions[counter].ToArray());
            }
        }

        private void CapturePosition()
        {
            for (int counter = 0; counter < m_LineRenderers.Count; counter++)
            {
                // Dropping the oldest point (last) and inserting the newest at index 0 keeps the
                // length constant. With 20 points captured every 0.02 s, a trail covers about 0.4
                // s of movement.
                m_Positions[counter].RemoveAt(m_Positions[counter].Count - 1);
                m_Positions[counter].Insert(0, m_LineRenderers[counter].transform.position);
                m_LineRenderers[counter].SetPositions(m_Positions[counter].ToArray());
            }

        }

        private void OnShift(Vector3 shift)
        {
            for (int counter = 0; counter < m_LineRenderers.Count; counter++)
            {
                // Reads the points back from the renderer so the shift applies to exactly what is
                // being drawn.
                Vector3[] positions = new Vector3[m_LineRenderers[counter].positionCount];
                m_LineRenderers[counter].GetPositions(positions);
                for (int counter2 = 0; counter2 < positions.Length; counter2++)
                {
                    positions[counter2] += shift;
                }
                m_LineRenderers[counter].SetPositions(positions);
            }
        }
    }
}
