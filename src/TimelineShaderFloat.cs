/*
 * Gives a main renderer its own copy of its material and shares that copy with optional extra
 * renderers. A serialized float is written to a named shader property on each frame it differs.
 * Setup runs in Awake or in Start, as chosen, and OnDestroy destroys the copy.
 */
using UnityEngine;

using Serialization = UnityEngine.Serialization;

public class TimelineShaderFloat : MonoBehaviour
{
  public enum eInitilizationLocation
  {
    AWAKE,
    START,
  }

  /// <summary>
  /// FormerlySerializedAs keeps values that were saved under the old field name m_Renderer.
  /// </summary>
  [SerializeField]
  [Serialization.FormerlySerializedAs("m_Renderer")]
  private Renderer m_MainRenderer;
  [SerializeField]
  private Renderer[] m_AdditionalRenderers;

  [SerializeField]
  private string m_ShaderProperty;
  [SerializeField]
  private float m_Value;

  /// <summary>
  /// Only decides whether the copy is made in Awake or in Start. Update first runs after Start, so
  /// the copy exists either way.
  /// </summary>
  [SerializeField]
  private eInitilizationLocation InitilizationMode;

  private Material m_Material;

  void Awake()
  {
    if (InitilizationMode == eInitilizationLocation.AWAKE)
    {
      InitilizeRenderers();
    }
  }

  void Start()
  {
    if (InitilizationMode == eInitilizationLocation.START)
    {
      InitilizeRenderers();
    }
  }

  void OnDestroy()
  {
    GameObject.Destroy(m_Material);
  }

  void Update()
  {
    // Reading before writing skips the set when the value is already there.
    if (m_Material.GetFloat(m_ShaderProperty) != m_Value)
    {
      m_Material.SetFloat(m_ShaderProperty, m_Value);
    }
  }

  private void InitilizeRenderers()
  {
    m_Material = new Material(m_MainRenderer.sharedMaterial);
    m_MainRenderer.sharedMaterial = m_Material;

    if (m_AdditionalRenderers != null)
    {
      for (int rendererIndex = 0; rendererIndex < m_AdditionalRenderers.Length; ++rendererIndex)
      {
        if (m_AdditionalRenderers[rendererIndex] != null)
        {
          // Every extra renderer gets the same copy, so one SetFloat reaches all of them. Null
          // entries are skipped.
          m_AdditionalRenderers[rendererIndex].sharedMaterial = m_Material;
        }
      }
    }
  }

}
