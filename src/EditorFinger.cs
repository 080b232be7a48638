/*
 * Moves a marker transform to follow touches while the debug GUI is on, converting each screen
 * position through the GUI camera and keeping the marker's own depth.
 */
using UnityEngine;
using HedgehogTeam.EasyTouch;
using TelraTia.BBDrift;

public class EditorFinger : MonoBehaviour, ITouchable
{
	private TouchableComponent m_TouchableComponent;

	[SerializeField]
	private Transform m_Finger;

	void Awake()
	{
		Destroy( gameObject );
	}

	/// <summary>
	/// Hides the marker on any frame the debug GUI is off, even in the middle of a touch.
	/// </summary>
	void LateUpdate()
	{
		if(	!DebugGUI.Instance.IsGUIOn )
		{
			m_Finger.gameObject.SetActive( false );
		}
	}

	#region ITouchable implementation

	public bool OnTouchBegan( TouchEvent evt )
	{
		m_Finger.gameObject.SetActive( true );
		HandleTouch( evt.position );

		return true;
	}

	public void OnTouchMoved( TouchEvent evt )
	{
		HandleTouch( evt.position );
	}

	public void OnTouchEnded( TouchEvent evt )
	{
		m_Finger.gameObject.SetActive( false );
	}

	#endregion

	void HandleTouch( Vector2 screenPos )
	{
		if( DebugGUI.Instance.IsGUIOn )
		{
			Vector3 mouseWorldPos = CameraManager.Instance.GUICamera.ScreenToWorldPoint( screenPos );
			// Keeps the marker's z so that only x and y follow the touch.
			mouseWorldPos.z = m_Finger.position.z;
			m_Finger.position = mouseWorldPos;
		}
	}
}
