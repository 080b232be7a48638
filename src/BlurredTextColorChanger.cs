using UnityEngine;

/// <summary>
/// Colours the blurred copy of a text: each frame the copy takes m_Color, the colour that its animation sets.
/// </summary>
public class BlurredTextColorChanger : MonoBehaviour
{
    [SerializeField]
    protected TextMesh m_TextMesh;

    [SerializeField]
    protected Color m_Color = Color.white;

    protected virtual void LateUpdate()
    {
        m_TextMesh.color = m_Color;
    }
}
