using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A scroller whose drag cannot take the content past its first or last item, shown between two clipping
/// points. It plays one of its selection sounds when it comes to rest on an item.
/// </summary>
public class ClampingScroller : ScrollItemController
{
    [SerializeField]
    private Transform m_BeginClippingPoint;

    [SerializeField]
    private Transform m_EndClippingPoint;

    protected List<AudioClip> m_SFXSelectionItems = new List<AudioClip>();

    public Transform BeginClippingPoint
    {
        get { return m_BeginClippingPoint; }
    }

    public Transform EndClippingPoint
    {
        get { return m_EndClippingPoint; }
    }

    protected override float ClampDragPosition(float position, float min, float max)
    {
        return Mathf.Clamp(position, min, max);
    }

    protected override void OnItemSnapped()
    {
        base.OnItemSnapped();

        if (m_SFXSelectionItems.Count > 0)
        {
            AudioClip clip = m_SFXSelectionItems[Random.Range(0, m_SFXSelectionItems.Count)];
            if (clip != null)
            {
                AudioManager.Instance.PlaySFX(clip);
            }
        }
    }
}
