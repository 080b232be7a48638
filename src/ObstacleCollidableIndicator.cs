/*
 * Floats an indicator object over an obstacle that deals no collision damage. Start decides once
 * whether the indicator is shown, and each LateUpdate takes a bobbing point above the obstacle,
 * projects it into the main camera's viewport and converts that back into the GUI camera's world
 * space.
 */
using UnityEngine;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.Common;

public class ObstacleCollidableIndicator : MonoBehaviour
{

    [SerializeField]
    private GameEntityCollidable m_Entity;
    [SerializeField]
    private float m_Amplitude = 0.2f;
    [SerializeField]
    private float m_Frequency = 15f;
    [SerializeField]
    private Vector3 m_Offset = new Vector3(0.0f, 1.0f, 0.0f);
    [SerializeField]
    private GameObject m_Indicator;
    /// <summary>
    /// True only when the entity's DamageAmountOnCollision is zero; it is set once in Start, so
    /// later attribute changes are not picked up.
    /// </summary>
    private bool m_CollidableIndicator;
    private Camera m_MainCamera;
    private Camera m_GUICamera;

    private const int CAMERA_DEPTH = -20;
    // Use this for initialization
    public void Start()
    {
        // Falls back to a GameEntityCollidable on this same GameObject when none is assigned.
        if (m_Entity == null)
        {
        m_Entity = GetComponent<GameEntityCollidable>();
        }
        m_CollidableIndicator = (m_Entity.AttributeData.DamageAmountOnCollision == 0) ? true : false;
        m_MainCamera = CameraManager.Instance.MainCamera;
        m_GUICamera = CameraManager.Instance.GUICamera;
        if (!m_CollidableIndicator)
        {
            m_Indicator.SetActive(false);
        }
        else
        {
            m_Indicator.SetActive(true);
            UpdatePosition();
        }
    }

    public void LateUpdate()
    {
        UpdatePosition();
    }

    private void UpdatePosition()
    {
        if (m_CollidableIndicator)
        {
            // Vertical bob: with amplitude 0.2 and frequency 15, y swings between offset.y - 0.2
            // and offset.y + 0.2 above the obstacle, with a period of 2π/15 ≈ 0.42 s.
            Vector3 pos = new Vector3(transform.position.x + m_Offset.x, transform.position.y + Mathf.Sin(Time.time * m_Frequency) * m_Amplitude + m_Offset.y, transform.position.z + + m_Offset.z);
            Vector3 viewPortPos = m_MainCamera.WorldToViewportPoint(pos);
            Vector3 GUIPos = m_GUICamera.ViewportToWorldPoint(viewPortPos);

            // Z is forced to CAMERA_DEPTH (-20) instead of the depth from the projection.
            m_Indicator.transform.position = new Vector3(GUIPos.x, GUIPos.y, CAMERA_DEPTH);
        }
    }
}
