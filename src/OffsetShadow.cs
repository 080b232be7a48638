/*
 * Keeps a shadow at its parent's position plus a fixed diagonal offset; optionally, as the tracked
 * transform (m_FollowTransform, else the parent) grows past its starting x scale, the offset
 * lengthens and the shadow shrinks.
 */
using UnityEngine;

public class OffsetShadow : MonoBehaviour {
  private const float DEFAULT_OFFSET_MULTIPLIER = 20f;
  private const float DEFAULT_SCALE_MUTLIPLIER = 0.5f; 

  public static readonly Vector3 SHADOW_DIRECTION = new Vector3(0.4f, -0.4f, 0.1f);

  [SerializeField]
  bool m_FollowParentScale = false;
  [SerializeField]
  private Transform m_FollowTransform;
  [SerializeField]
  float m_ScaleMultiplier = DEFAULT_SCALE_MUTLIPLIER;
  [SerializeField]
  float m_OffsetMultiplier = DEFAULT_OFFSET_MULTIPLIER;

  Vector3 m_ParentStartScale;
  Vector3 m_BaseLocalScale;

  public float m_OffsetModifier = 1f;

  void Awake() {
    m_BaseLocalScale = transform.localScale;

    if(m_FollowTransform != null) {
      m_ParentStartScale = m_FollowTransform.localScale;
    } else {
      m_ParentStartScale = transform.parent.localScale;
    }
  }

  protected void Update() {
    if(transform.parent != null) {
      Vector3 shadowOffset = SHADOW_DIRECTION;

      if(m_FollowParentScale) {
        float parentScaleOffset = 1.0f;

        if(m_FollowTransform != null) {
          parentScaleOffset = ((m_FollowTransform.localScale.x / m_ParentStartScale.x) - 1.0f);
        } else {
          parentScaleOffset = ((transform.parent.localScale.x / m_ParentStartScale.x) - 1.0f);
        }

        // Shrinking below the start scale is clamped to no change.
        parentScaleOffset = Mathf.Max(0f, parentScaleOffset);

        // Example: start x 1, now 1.1, offset multiplier 20, modifier 1 → growth 0.1, x and y
        // offset ×3 to (1.2,-1.2), z kept at 0.1, shadow scale 1 − 0.1×0.5 = 0.95 of base.
        shadowOffset *= m_OffsetModifier * (1f + (parentScaleOffset * m_OffsetMultiplier));
        shadowOffset.z = SHADOW_DIRECTION.z;

        float scale = (1f - parentScaleOffset * m_ScaleMultiplier);
        transform.localScale = new Vector3(scale * m_BaseLocalScale.x, scale * m_BaseLocalScale.y, 1.0f);
      }

      transform.position = transform.parent.position + shadowOffset;
    }
  }
}
