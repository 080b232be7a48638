using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The list of items a scroller shows: the active ScrollDataItems directly under this object, plus those
/// that callers add to <see cref="ComponentList"/>. Subclasses sort or filter the list.
/// </summary>
public class ScrollData : MonoBehaviour
{
    [SerializeField]
    protected List<ScrollDataItem> m_ComponentList = new List<ScrollDataItem>();

    private bool m_IsInitialized;

    public List<ScrollDataItem> ComponentList
    {
        get { return m_ComponentList; }
    }

    /// <summary>
    /// Fills the list once, or again when forced.
    /// </summary>
    public void Initialization(bool force)
    {
        if (m_IsInitialized && !force)
        {
            return;
        }

        m_IsInitialized = true;
        FeedComponentList();
        RefreshComponentList();
    }

    /// <summary>
    /// Adds the active items directly under this object that the list does not hold yet, in hierarchy order.
    /// </summary>
    public virtual void FeedComponentList()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            ScrollDataItem item = child.GetComponent<ScrollDataItem>();
            if (item != null && child.gameObject.activeSelf && !m_ComponentList.Contains(item))
            {
                m_ComponentList.Add(item);
            }
        }
    }

    /// <summary>
    /// Drops the items that were destroyed.
    /// </summary>
    public virtual void RefreshComponentList()
    {
        m_ComponentList.RemoveAll(item => item == null);
    }

    /// <summary>
    /// The index of the item with the given id, or -1.
    /// </summary>
    public int GetIndex(string itemId)
    {
        return m_ComponentList.FindIndex(item => item.ItemId == itemId);
    }
}
