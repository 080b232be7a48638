/*
 * Smoothly zooms one Cinemachine virtual camera by moving its orthographic size toward a target
 * each frame. The target is always a multiplier of the size captured in Awake. A lock freezes the
 * target until it is unlocked, and lerping can be turned off so the size snaps.
 */
using Cinemachine;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene.Cameras
{
    public class CameraZoomController : MonoBehaviour
    {
        [SerializeField]
        CinemachineVirtualCamera m_CinemachineCamera;

        private float m_InitialOrthographicSize;

        private bool m_IsLerping = true;

        public bool  IsLocked      { get; private set; }
        public float TargetOrthographicSize { get; private set; }

        private void Awake()
        {
            // Every multiplier passed in later is relative to this starting size.
            m_InitialOrthographicSize = m_CinemachineCamera.m_Lens.OrthographicSize;
            TargetOrthographicSize    = m_InitialOrthographicSize;
        }

        private void Update()
        {
            if (m_CinemachineCamera.m_Lens.OrthographicSize != TargetOrthographicSize)
            {
                // Uses unscaled time, so zooming continues while the game's time scale is 0. With
                // ZoomSpeed 2 and a 0.016 s frame, each frame closes 3.2% of the remaining gap.
                var t = CamerasController.Config.Data.ZoomSpeed * Time.unscaledDeltaTime;

                if (m_IsLerping == false)
                {
                    // With lerping disabled, t = 1 makes Lerp land on the target in a single
                    // frame.
                    t = 1f;
                }
                
                m_CinemachineCamera.m_Lens.OrthographicSize =
                    Mathf.Lerp(m_CinemachineCamera.m_Lens.OrthographicSize, TargetOrthographicSize, t);
            }
        }

        public void ChangeOrthographicSize(float baseMultiplier)
        {
            if (IsLocked == false)
            {
                TargetOrthographicSize = baseMultiplier * m_InitialOrthographicSize;
            }
            else
            {
                // Changes made while locked are dropped with a warning rather than queued.
                Debudge.LogWarning(GetType().Name, "Trying to change the zoom of a locked camera.");
            }
        }

        /// <summary>
        /// Sets the target and locks it in one step. Unlocking later leaves that target in place
        /// until the next change.
        /// </summary>
        public void LockOrthographicSize(float baseMultiplier)
        {
            if (IsLocked == false)
            {
                TargetOrthographicSize = m_InitialOrthographicSize * baseMultiplier;
                IsLocked               = true;
            }
            else
            {
                Debudge.LogWarning(GetType().Name, "Trying to change the zoom of a locked camera.");
            }
        }

        public void UnlockOrthographicSize()
        {
            IsLocked = false;
        }

        public void EnableLerping(bool enabled)
        {
            m_IsLerping = enabled;
        }
    }
}
