// Stand-in for UnityEngine.AnimationClip (Unity engine): name, frame rate and wrap mode kept; the length spans the keys of its curves.
using System;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        [SerializeField] private float m_FrameRate = 60f;
        [SerializeField] private WrapMode m_WrapMode = WrapMode.Default;
        [SerializeField] private bool m_HasKeys;
        [SerializeField] private float m_StartTime;
        [SerializeField] private float m_StopTime;

        public float frameRate { get { return m_FrameRate; } set { m_FrameRate = value; } }

        public WrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }

        /// <summary>Seconds from the first key to the last over all curves.</summary>
        public float length => m_HasKeys ? m_StopTime - m_StartTime : 0f;

        /// <summary>The curve is not played back (nothing is animated); its keys set the clip's length.</summary>
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            if (curve == null) return;
            foreach (Keyframe key in curve.keys)
            {
                m_StartTime = m_HasKeys ? Mathf.Min(m_StartTime, key.time) : key.time;
                m_StopTime = m_HasKeys ? Mathf.Max(m_StopTime, key.time) : key.time;
                m_HasKeys = true;
            }
        }
    }
}
