/*
 * Accumulates scaled and unscaled frame time while running. Awake zeroes both, and ResetTracking
 * also stops tracking, so StartTracking must be called again afterwards.
 */
using UnityEngine;

public class RunDurationTracker : MonoBehaviour {
    private float m_ElapsedTime;
    public float ElapsedTime => m_ElapsedTime;

    private float m_UnscaledElapsedTime;
    public float UnscaledElapsedTime => m_UnscaledElapsedTime;

    private bool m_IsRunning = false;

    private void Awake() {
        ResetTracking();
    }

    private void Update() {
        if (m_IsRunning) {
            m_ElapsedTime += Time.deltaTime;
            // Unscaled time keeps counting when Time.timeScale is zero or changed.
            m_UnscaledElapsedTime += Time.unscaledDeltaTime;
        }
    }

    public void StartTracking() {
        m_IsRunning = true;
    }

    public void StopTracking() {
        m_IsRunning = false;
    }

    public void ResetTracking() {
        m_ElapsedTime = m_UnscaledElapsedTime = 0f;
        m_IsRunning = false;
    }
}
