/*
 * Plays a pulse hint after a period without touches: a timer fires the hint, touching stops the
 * timer and hides any playing hint, and lifting the finger restarts the countdown. The timer only
 * advances while StartHint has enabled it and StopHint has not since disabled it.
 */
using UnityEngine;

public class InactivityPulseHint : MonoBehaviour {
  [SerializeField]
  PulseHint m_Hint;
  [SerializeField]
  float m_TimeBeforePulse;
  TelraTia.BBDrift.BBDriftTimer m_InactivityTimer;

  [SerializeField]
  bool m_UseScaledTime = true;

  bool m_IsEnabled = false;



  private void Awake() {
    if(m_Hint != null) {
      m_InactivityTimer = new TelraTia.BBDrift.BBDriftTimer(m_TimeBeforePulse, m_UseScaledTime);
      m_InactivityTimer.m_OnDone += m_Hint.PlayOnce;
      // Each firing also calls the timer's Restart, so the hint keeps recurring while idle instead
      // of playing once.
      m_InactivityTimer.m_OnDone += m_InactivityTimer.Restart;

      m_InactivityTimer.Start();

      SingletonComponent<TouchManager>.Instance.OnTouchBegan += Stop;
      SingletonComponent<TouchManager>.Instance.OnTouchEnded += Restart;
    }
  }

  private void OnDestroy() {
    SingletonComponent<TouchManager>.Instance.OnTouchBegan -= Stop;
    SingletonComponent<TouchManager>.Instance.OnTouchEnded -= Restart;

    if(m_Hint != null) {
      m_InactivityTimer.m_OnDone -= m_Hint.PlayOnce;
      m_InactivityTimer.m_OnDone -= m_InactivityTimer.Restart;
      m_InactivityTimer = null;
    }
  }

  private void Update() {
    if(m_IsEnabled) {
      m_InactivityTimer.Update();
    }
  }

  public void StartHint(bool immediate=false) {
    m_IsEnabled = true;
    if(immediate) {
      m_Hint.PlayOnce();
      m_InactivityTimer.Start();
    } else {
      m_InactivityTimer.Start();
    }
  }

  public void StopHint() {
    m_IsEnabled = false;
    // Passes a throwaway event only to reuse the touch-began handler.
    Stop(new TouchEvent());
  }

  void Stop(TouchEvent evt) {
    m_InactivityTimer.Stop();
    if(m_Hint.IsPlaying) {
      m_Hint.TurnOff();
    }
  }

  void Restart(TouchEvent evt) {
    m_InactivityTimer.Restart();
  }
}
