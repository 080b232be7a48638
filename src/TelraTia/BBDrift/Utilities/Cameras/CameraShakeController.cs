using UnityEngine;

namespace TelraTia.BBDrift.Utilities.Cameras
{
    /// <summary>
    /// Shakes its object (a menu screen's camera) about where it rests: the shake starts at the given intensity and
    /// dies out over the given time. The run's camera has its own shake (GameScene.Cameras.CameraShakeController).
    /// </summary>
    public class CameraShakeController : MonoBehaviour
    {
        private Vector3 m_RestPosition;
        private float m_Intensity;
        private float m_Time;
        private float m_TimeLeft;

        public void Shake(float intensity, float time)
        {
            if (m_TimeLeft <= 0f)
            {
                m_RestPosition = transform.localPosition;
            }

            m_Intensity = intensity;
            m_Time = time;
            m_TimeLeft = time;
        }

        private void Update()
        {
            if (m_TimeLeft <= 0f)
            {
                return;
            }

            m_TimeLeft -= Time.deltaTime;
            transform.localPosition = m_TimeLeft > 0f
                ? m_RestPosition + (Vector3)(Random.insideUnitCircle * m_Intensity * m_TimeLeft / m_Time)
                : m_RestPosition;
        }
    }
}
