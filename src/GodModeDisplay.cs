/*
 * Destroys its own game object as soon as it wakes.
 */
using UnityEngine;

public class GodModeDisplay : MonoBehaviour {
  [SerializeField]
  protected Renderer m_Visual;

  private void Awake() {
    UpdateState();
  }

  private void UpdateState() {
    Destroy(gameObject);
  }
}
