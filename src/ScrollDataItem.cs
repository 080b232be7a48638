using UnityEngine;

/// <summary>
/// One entry of a scroller: its id, the object it shows and the collider that marks its place.
/// </summary>
public class ScrollDataItem : MonoBehaviour
{
    public string m_ItemId;

    public GameObject m_ToBeDisplayed;

    public Collider m_ItemCollider;

    public string ItemId
    {
        get { return m_ItemId; }
        set { m_ItemId = value; }
    }
}
