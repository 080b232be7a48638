/*
 * Refreshes an ON/OFF label on wake and on each button press, reading a local flag that
 * UpdateVisual sets to false.
 */
using UnityEngine;

public class GodModeDebug : MonoBehaviour {
  [SerializeField]
  UIButton m_Button;
  [SerializeField]
  BoundedText m_Text;

  void Awake () {
    m_Button.ButtonFiredResponse += ToggleGodMode;
    UpdateVisual();
  }

  void UpdateVisual() {
    bool isOn = false;
    m_Text.UpdateText(isOn ? "ON" : "OFF");
  }

  void ToggleGodMode() {
    UpdateVisual();
  }  
}
