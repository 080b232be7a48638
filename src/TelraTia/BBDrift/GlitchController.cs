/*
 * Runs a timed shader glitch: StartGlitch enables the material keyword and a timer, Update writes
 * intensity times the curve at the timer's ratio, and the timer's completion calls StopGlitch,
 * which resets intensity, drops the timer and disables the keyword.
 */
using UnityEngine;

namespace TelraTia.BBDrift {
  public class GlitchController : MonoBehaviour {
    const string INTENSITY_KEY = "_GlitchIntensity";
    const string GLITCH_KEYWORD = "ENABLE_GLITCH";
    const float BASE_INTENSITY = 1f;

    [SerializeField]
    AnimationCurve m_IntensityCurve;
    [SerializeField]
    Material m_Material;

    BBDriftTimer m_DurationTimer = null;



    private void Update() {
      if(m_DurationTimer != null) {
        m_DurationTimer.Update();
        // Checked again because the timer's Update can complete and call StopGlitch, which sets
        // this field to null.
        if(m_DurationTimer != null) {
          m_Material.SetFloat(INTENSITY_KEY, 
                              m_Intensity * m_IntensityCurve.Evaluate(m_DurationTimer.Ratio));
        }
      }
    }



    float m_Intensity = BASE_INTENSITY;

    public void StartGlitch(float intensity, float duration) {
      m_Intensity = intensity;
      m_Material.EnableKeyword(GLITCH_KEYWORD);

      m_DurationTimer = new BBDriftTimer(duration, true);
      m_DurationTimer.m_OnDone = StopGlitch;
      m_DurationTimer.Start();
    }



    public void StopGlitch() {
      m_Intensity = BASE_INTENSITY;
      m_DurationTimer = null;
      m_Material.DisableKeyword(GLITCH_KEYWORD);
    }
  }
}
