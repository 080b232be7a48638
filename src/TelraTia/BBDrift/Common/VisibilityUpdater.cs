/*
 * Turns the engine's per-renderer visibility messages into BecameVisible and BecameInvisible
 * events, passing them on only while the main camera from CameraManager exists and is enabled. The
 * m_IsVisible flag keeps repeated visible messages from firing the event twice in a row.
 */
using TelraTia.BBDrift;
using System;
using UnityEngine;

namespace TelraTia.BBDrift.Common {
    public class VisibilityUpdater : MonoBehaviour {
        private Camera m_Camera;
        private Camera MainCamera {
            get {
                if (m_Camera == null) {
                    m_Camera = CameraManager.Instance.MainCamera;
                }
                return m_Camera;
            }
        }
        private bool m_IsVisible = false;
        public event Action BecameVisible {
            add {
                // Adding or removing a handler clears the flag, so the next visible message fires
                // even if the object is already on screen.
                m_IsVisible = false;
                m_BecameVisible += value;
            }
            remove {
                m_IsVisible = false;
                m_BecameVisible -= value;
            }
        }

        public event Action BecameInvisible {
            add {
                m_IsVisible = false;
                m_BecameInvisible += value;
            }
            remove {
                m_IsVisible = false;
                m_BecameInvisible -= value;
            }
        }

        event Action m_BecameVisible;
        event Action m_BecameInvisible;

        private void OnBecameVisible() {
            if (MainCamera != null && MainCamera.enabled && !m_IsVisible) {
                m_IsVisible = true;
                if (m_BecameVisible != null) {
                    m_BecameVisible();
                }
            }
        }

        /// <summary>
        /// Unlike the visible case there is no flag check, so every invisible message that arrives
        /// while the camera is enabled fires the event.
        /// </summary>
        private void OnBecameInvisible() {
            if (MainCamera != null && MainCamera.enabled) {
                m_IsVisible = false;
                if (m_BecameInvisible != null) {
                    m_BecameInvisible();
                }
            }
        }
    }
}
