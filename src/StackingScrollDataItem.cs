using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds a group of sub items that share one scroll slot; SortLayout reorders them on screen by
/// cost.
/// </summary>
public class StackingScrollDataItem : ScrollDataItem
{
  public struct sSortedListZip
  {
    public StoreScrollData.StoreItemSortPair SortPair;
    public ScrollDataItem Item;

    public sSortedListZip(StoreScrollData.StoreItemSortPair pair, ScrollDataItem item)
    {
      SortPair = pair;
      Item = item;
    }
  }

  /// <summary>
  /// Compares by cost only. List.Sort is not stable, so items with equal cost can end in any order.
  /// </summary>
  private static int CompareGreaterThan(sSortedListZip a, sSortedListZip b)
  {
    int compare = a.SortPair.cost.CompareTo(b.SortPair.cost);
    if (compare == 0) return 0;

    //ugly checking the "objects" here since since it is more important to sort by item deck position.
    //in the event two objects have the same cost (ie both are $text$)
    if (compare > 0)
    {
      return 1;
    }
    else
    {
      return -1;
    }
  }

  public System.Collections.Generic.List<ScrollDataItem> m_SubItems = new System.Collections.Generic.List<ScrollDataItem>();

  /// <summary>
  /// With no sub items, this returns the default pair. Otherwise the existing positions are
  /// reassigned in cost order, and the pair of the first item after sorting is returned.
  /// </summary>
  public StoreScrollData.StoreItemSortPair SortLayout(bool isAscending,
    int defaultPriority, decimal defaultPrice)
  {
    if (m_SubItems == null || m_SubItems.Count == 0)
    {
      return new StoreScrollData.StoreItemSortPair()
      {
        cost = defaultPrice,
        priority = defaultPriority
      };
    }

    //create a plot of all the transform values
    List<Vector3> positionOfComponents = new List<Vector3>();
    List<sSortedListZip> listToSort = new List<sSortedListZip>();

    for (int i = 0; i < m_SubItems.Count; ++i)
    {
      positionOfComponents.Add(m_SubItems[i].transform.localPosition);

      listToSort.Add(new sSortedListZip(
          StoreScrollData.GetStoreItemSortPair(m_SubItems[i], isAscending,
          defaultPriority, defaultPrice), m_SubItems[i]));
    }

    if (isAscending)
    {
      listToSort.Sort(CompareGreaterThan);
      // Positions are sorted by x in the same direction, so the i-th item by cost takes the i-th
      // x. With x values 0, 5 and 10 and costs 3, 1 and 2 in ascending order, the cost-1 item
      // moves to 0 and the cost-3 item to 10.
      positionOfComponents.Sort((a, b) => { return a.x.CompareTo(b.x); });
    }
    else
    {
      listToSort.Sort((a, b) => { return CompareGreaterThan(b, a); });
      positionOfComponents.Sort((a, b) => { return b.x.CompareTo(a.x); });
    }

    //assign new transform values
    for (int i = 0; i < listToSort.Count; ++i)
    {
      listToSort[i].Item.transform.localPosition = positionOfComponents[i];
    }

    return listToSort[0].SortPair;
  }
}
