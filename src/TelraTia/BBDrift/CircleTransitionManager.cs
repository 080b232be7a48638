using System;
using UnityEngine;

namespace TelraTia.BBDrift
{
    /// <summary>
    /// The onboarding's spotlight: an overlay over the screen with a circular hole. HideScreen darkens the screen to
    /// the parameters' alpha around a circle of their radius, centred on their target (or origin); ShowScreen clears
    /// the screen again. Each fades over the transition duration (real time: the game may be paused), then calls back.
    /// </summary>
    public class CircleTransitionManager : MonoBehaviour
    {
        #region Nested Types

        public class Parameters
        {
            public float Alpha;
            public float Radius;
            public Transform Target;
            public Vector3 Origin;
        }

        #endregion

        #region Consts

        private const string ALPHA_SHADER_KEY = "_Alpha";
        private const string RADIUS_SHADER_KEY = "_Radius";
        private const string CENTER_SHADER_KEY = "_Center";

        #endregion

        #region Variables

        [SerializeField]
        private Renderer m_Overlay;

        [SerializeField]
        private float m_TransitionDuration = 0.3f;

        private Parameters m_Parameters;
        private float m_Alpha;
        private float m_StartAlpha;
        private float m_TargetAlpha;
        private float m_TransitionTime = -1f;
        private Action m_OnDone;

        #endregion

        #region Unity Methods

        private void Update()
        {
            if (m_TransitionTime < 0f)
            {
                return;
            }

            m_TransitionTime += Time.unscaledDeltaTime;
            float ratio = m_TransitionDuration > 0f ? Mathf.Clamp01(m_TransitionTime / m_TransitionDuration) : 1f;
            SetAlpha(Mathf.Lerp(m_StartAlpha, m_TargetAlpha, ratio));

            if (ratio >= 1f)
            {
                m_TransitionTime = -1f;
                m_Overlay.enabled = m_Alpha > 0f;

                Action onDone = m_OnDone;
                m_OnDone = null;
                if (onDone != null)
                {
                    onDone();
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Clears the overlay: the whole screen shows again.
        /// </summary>
        public void ShowScreen(Parameters parameters, Action onDone = null)
        {
            StartTransition(parameters, 0f, onDone);
        }

        /// <summary>
        /// Darkens the screen around the circle of the parameters.
        /// </summary>
        public void HideScreen(Parameters parameters, Action onDone = null)
        {
            StartTransition(parameters, parameters.Alpha, onDone);
        }

        #endregion

        #region Private Methods

        private void StartTransition(Parameters parameters, float alpha, Action onDone)
        {
            m_Parameters = parameters;
            m_StartAlpha = m_Alpha;
            m_TargetAlpha = alpha;
            m_OnDone = onDone;
            m_TransitionTime = 0f;
            m_Overlay.enabled = true;
            SetAlpha(m_Alpha);
        }

        private void SetAlpha(float alpha)
        {
            m_Alpha = alpha;

            Vector3 center = m_Parameters.Target != null ? m_Parameters.Target.position : m_Parameters.Origin;
            Material material = m_Overlay.material;
            material.SetFloat(ALPHA_SHADER_KEY, alpha);
            material.SetFloat(RADIUS_SHADER_KEY, m_Parameters.Radius);
            material.SetVector(CENTER_SHADER_KEY, center);
        }

        #endregion
    }
}
