/*
 * Pins this object to a serialized world position, reapplied every Update.
 */
using UnityEngine;

public class LockWorldPosition : MonoBehaviour {
  [SerializeField]
  private Vector3 m_InitialPosition;

  void Update () {
    if(transform.position != m_InitialPosition) {
      transform.position = m_InitialPosition;
    }
  }
}
