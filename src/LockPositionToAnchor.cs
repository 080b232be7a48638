/*
 * Copies the anchor's world position onto this object every LateUpdate, in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LockPositionToAnchor : MonoBehaviour {
  [SerializeField]
	private Transform m_Anchor;

	void LateUpdate () {
    if(transform.position != m_Anchor.position) {
      transform.position = m_Anchor.position;
    }
	}
}
