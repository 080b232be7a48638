/*
 * One frame after Start, it shrinks the animated object to zero scale and moves the inherited text
 * mesh onto the UI layer.
 */
using UnityEngine;

public class FingerWarningTextColorChanger : BlurredTextColorChanger
{
	[SerializeField] 
	protected GameObject m_AnimatedObject;

	void Start()
	{
		DelayCall.ByOneFrame(DelayedCall);
	}

	void DelayedCall()
	{
		m_AnimatedObject.transform.localScale = Vector3.zero;
		m_TextMesh.gameObject.layer = LayerMask.NameToLayer("UI");
	}
}
