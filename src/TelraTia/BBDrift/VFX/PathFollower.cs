using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace TelraTia.BBDrift.VFX
{
	/// <summary>
	/// Used to create a moving line that fades from the forward to the rear end points.
	/// </summary>
	public class PathFollower : MonoBehaviour 
	{
        //------------------
        // Exposed Fields
        //------------------------

        #region Exposed Fields

        [Header("Path Follow Parameters")]

		/// <summary>
		/// The total distance to maintain between <see cref="m_ForwardPoint"/> and <see cref="m_RearPoint"/>.
		/// </summary>
		[SerializeField] protected float m_TargetLength = 0f;

		/// <summary>
		/// Value used the control the speed of the forward and rear points as they
		/// path trail behind.
		/// </summary>
		[SerializeField] protected float m_Speed = 0f;

		/// <summary>
		/// The local transform of the front track. 
		/// </summary>
		[Space]
		[SerializeField] protected Transform m_ForwardPoint = null;

		/// <summary>
		/// The local transform of the rear track.
		/// </summary>
		[SerializeField] protected Transform m_RearPoint = null;

        /// <summary>
        /// If set to true, tweens will use unity's Time.deltaTime for timings, otherwise they use Time.unscaledDeltaTime.
        /// </summary>
        [Space]
        [SerializeField] protected bool m_UseScaledTime = true;

        [Header("Path")]
        [SerializeField] protected List<PathSegment> m_PathSegments = new List<PathSegment>();

        #endregion

        //------------------
        // Private Fields
        //------------------------

        #region Private Fields

        protected bool m_IsEnabled = false;

        // The index of the path segment being used
        protected int m_CurrentPathIndex = -1;

        #endregion

        //------------------
        // Private Members
        //------------------------

        #region Private Members

        private PathSegment CurrentPathSegment
        {
            get
            {
                bool isValid = 0 <= m_CurrentPathIndex && m_CurrentPathIndex < m_PathSegments.Count;
                isValid &= m_PathSegments.Count > 0;
                if (isValid)
                {
                    return m_PathSegments[m_CurrentPathIndex];
                }
                return null;
            }
        }

        #endregion

        //-------------------------
        // Public Interface Method
        //------------------------

        #region Public Methods

        // Enables or disables path following
        public virtual void SetEnabled(bool enable)
        {
			if (m_IsEnabled != enable) 
			{
				m_IsEnabled = enable;

				if (m_IsEnabled) 
				{
	                // Resume on next segment
	                StartNextSegment();
				}
	            else 
				{
	                // Stop Anchors 
	                m_ForwardPoint.DOKill(false);
	                // Killing without completing skips the rear tween's onComplete, so no next
	                // segment is started.
	                m_RearPoint.DOKill(false);
	            }
			}
        }

        #endregion

        #region Path Management

        // Starts the next path segment as the current segment
        private void StartNextSegment()
        {
           // Increment the index, wrap to the start if at the end
           m_CurrentPathIndex = m_PathSegments.Count > 0 ? (++m_CurrentPathIndex) % m_PathSegments.Count : -1;

            // Make sure our path is valid
            if (CurrentPathSegment != null && CurrentPathSegment.Points.Length > 0)
            {
                // Snap to start of path and start moving the forward anchor.
                m_ForwardPoint.transform.localPosition = CurrentPathSegment.Points[0];
                // The index starts at -1, so the first segment used is index 0. With 3 segments,
                // index 2 wraps to 0. Both anchors snap to the first point.
                m_RearPoint.transform.localPosition = CurrentPathSegment.Points[0];
                MoveForwardAnchor();

                // Calculate the delay to get close to our target length and move the rear anchor.
                // This will have slightly delay it based on the actual length, so it will not be exact.
                float delay = m_TargetLength / m_Speed;
                // m_Speed must be non-zero. For example, a target of 2 at speed 4 gives a 0.5 s
                // delay. InQuad easing makes the real gap vary along the path.
                MoveRearAnchor(delay);
            }
            else
            {
                // Nothing moves and no onComplete chain exists, so following stops while
                // m_IsEnabled stays true.
                Debudge.LogError("Path Segment is invalid!");
            }
        }

        // Calcualtes the move time based on the length of the current path segment and
        // performs the Linear tween executed to move the forward anchor.
        private void MoveForwardAnchor()
        {
            // Both anchors share this duration, so the forward anchor arrives delay seconds
            // earlier and waits at the end.
            float time = CurrentPathSegment.Length / m_Speed;
            var tween = m_ForwardPoint.DOLocalPath(
               CurrentPathSegment.Points, time, PathType.Linear, PathMode.Full3D, 10);

            // PathType.Linear sets the path shape; the easing here is InQuad, so the anchor
            // accelerates.
            tween.easeType = Ease.InQuad;
            if (!m_UseScaledTime)
            {
                // true makes the tween ignore Time.timeScale.
                tween.SetUpdate(true);
            }
        }

        // Calcualtes the move time based on the length of the current path segment and
        // performs the Linear and delayed tween for the rear anchor.
        private void MoveRearAnchor(float delay)
        {
            float time = CurrentPathSegment.Length / m_Speed;
            var tween = m_RearPoint.DOLocalPath(
            CurrentPathSegment.Points, time, PathType.Linear, PathMode.Full3D, 10);

            tween.easeType = Ease.InQuad;
            tween.SetDelay(delay);
            if (!m_UseScaledTime)
            {
                tween.SetUpdate(true);
            }
            // Only the rear tween chains, so the next segment starts once the rear anchor reaches
            // the end.
            tween.onComplete = StartNextSegment;
        }

        #endregion
    }


    /// <summary>
    /// Container class used to hold a group of <see cref="Transform"/>s with 
    /// specific positions uses as path points for electricity.
    /// </summary>
    [System.Serializable]
    public class PathSegment
    {
        #region Private Fields

        // The points resulting from the parsed transform anchors
        private Vector3[] m_Points = null;

        // The tweenable local anchor points
        [SerializeField]
        private List<Transform> m_PositionAnchors = new List<Transform>();

        // The total length of the path segment.
        private float m_Length = -1f;

        #endregion

        #region Public Fields

        // The tweenable local points
        public Vector3[] Points
        {
            get
            {
                // Cached on first read, so later anchor moves are not picked up.
                if (m_Points == null)
                {
                    CalculatePoints();
                }
                return m_Points;
            }
        }

        // The length of the path found by adding up the distances between
        // each point.
        public float Length
        {
            get
            {
                // Cached the same way. A segment with one point has length 0, which gives a
                // zero-duration tween.
                if (m_Length < 0f)
                {
                    CalculateLength();
                }
                return m_Length;
            }
        }

        #endregion

        #region Private Methods

        // Calculates the full length of the path by adding up the dist between each point.
        private void CalculateLength()
        {
            // Add up the distance of each point
            m_Length = 0;
            // Reading Points first guarantees m_Points is filled before it is indexed directly.
            for (int i = 1; i < Points.Length; i++)
            {
                m_Length += Vector3.Distance(m_Points[i], m_Points[i - 1]);
            }
        }

        // Parses the data from the points.
        private void CalculatePoints()
        {
            m_Points = new Vector3[m_PositionAnchors.Count];
            for (int i = 0; i < m_PositionAnchors.Count; ++i)
            {
                // These are local positions; the tween applies them as local positions of the
                // follower anchors.
                m_Points[i] = m_PositionAnchors[i].localPosition;
            }
        }

        #endregion
    }
}
