/*
 * Orders and prunes the entries of a store scroll list by section. After the base list is filled,
 * FeedComponentList rebuilds it from four inspector-set section lists. It uses the section order
 * and price sort mode given by the store ordering config from StoreConfigDataManager. Price
 * comparisons rank items by a priority and a cost, read from a pack button, a hard currency
 * button, or a stacking item's own layout. RemoveComponent takes an entry out, and also removes
 * its section header once no other item of that section remains.
 */
using TelraTia.BBDrift;
using TelraTia.BBDrift.Configs;
using System;
using System.Collections.Generic;
using UnityEngine;

public class StoreScrollData : ScrollData
{
    /// <summary>
    /// Item ids containing this text mark section header entries; RemoveComponent uses it to spot a
    /// header left with nothing beneath it.
    /// </summary>
    private const string SECTION_SEPERATOR_KEY = "SECTION_";

    /// <summary>
    /// Membership lists per store section. RemoveComponent uses them to find an item's section, and
    /// SortScrollItemsFromConfig sorts them in place and joins them in the configured section
    /// order.
    /// </summary>
    [SerializeField] private List<ScrollDataItem> m_SoftCurrencyItems = new List<ScrollDataItem>();
    [SerializeField] private List<ScrollDataItem> m_HardCurrencyItems = new List<ScrollDataItem>();
    [SerializeField] private List<ScrollDataItem> m_FuelCurrencyItems = new List<ScrollDataItem>();
    [SerializeField] private List<ScrollDataItem> m_StarterPackItems = new List<ScrollDataItem>();

    /// <summary>
    /// Lets the base class fill m_ComponentList, then replaces its contents with the config-ordered
    /// result, so the final list holds the items of the four section lists in section order.
    /// </summary>
    public override void FeedComponentList()
    {
        base.FeedComponentList();

        List<ScrollDataItem> sorted = new List<ScrollDataItem>();
        sorted = SortScrollItemsFromConfig(m_ComponentList);

        m_ComponentList.Clear();

        m_ComponentList.AddRange(sorted);
    }

    /// <summary>
    /// Removes an entry and, when that leaves its section with only its header, removes the header
    /// too. The section is the first of starter pack, hard currency, fuel and soft currency whose
    /// list contains the element; an element in none of them is simply removed. Example: a fuel
    /// section shows a header plus one pack; removing the pack leaves targetList holding only the
    /// header, whose visual is destroyed and whose entry is dropped.
    /// </summary>
    public void RemoveComponent(ScrollDataItem element)
    {
        List<ScrollDataItem> targetList = new List<ScrollDataItem>();

        if (m_StarterPackItems.Contains(element))
        {
            foreach (ScrollDataItem dataItem in m_StarterPackItems)
            {
                if (m_ComponentList.Contains(dataItem))
                {
                    targetList.Add(dataItem);
                }
            }
        }
        else if (m_HardCurrencyItems.Contains(element))
        {
            foreach (ScrollDataItem dataItem in m_HardCurrencyItems)
            {
                if (m_ComponentList.Contains(dataItem))
                {
                    targetList.Add(dataItem);
                }
            }
        }
        else if (m_FuelCurrencyItems.Contains(element))
        {
            foreach (ScrollDataItem dataItem in m_FuelCurrencyItems)
            {
                if (m_ComponentList.Contains(dataItem))
                {
                    targetList.Add(dataItem);
                }
            }
        }
        else if (m_SoftCurrencyItems.Contains(element))
        {
            foreach (ScrollDataItem dataItem in m_SoftCurrencyItems)
            {
                if (m_ComponentList.Contains(dataItem))
                {
                    targetList.Add(dataItem);
                }
            }
        }

        // Only the element's siblings that are still listed count toward deciding whether the
        // header is now alone.
        targetList.Remove(element);
        if (targetList.Count == 1 && targetList[0].m_ItemId.Contains(SECTION_SEPERATOR_KEY))
        {
            // Destroys the header's displayed object immediately rather than at frame end, then
            // removes the header entry itself.
            DestroyImmediate(targetList[0].m_ToBeDisplayed);
            m_ComponentList.Remove(targetList[0]);
        }
        m_ComponentList.Remove(element);
    }

    /// <summary>
    /// Walks the configured sections in order, picks the matching serialized list, sorts it in
    /// place by its sort mode, and appends it. Section names other than the four known ones add an
    /// empty list. Sort modes other than the two price modes keep a list's existing order.
    /// </summary>
    private List<ScrollDataItem> SortScrollItemsFromConfig(List<ScrollDataItem> items)
    {
        List<ScrollDataItem> sorted = new List<ScrollDataItem>();
        for (int i = 0; i != SingletonComponent<StoreConfigDataManager>.Instance.OrderingConfig.Data.Sections.Count; i++)
        {
            StoreOrderingConfiguration.StoreOrderingSection section = SingletonComponent<StoreConfigDataManager>.Instance.OrderingConfig.Data.Sections[i];
            List<ScrollDataItem> comparativeList;
            switch (section.SectionName)
            {
                case "SECTION_STARTER_PACK":
                    comparativeList = m_StarterPackItems;
                    break;
                case "SECTION_HARD_CURRENCY":
                    comparativeList = m_HardCurrencyItems;
                    break;
                case "SECTION_SOFT_CURRENCY":
                    comparativeList = m_SoftCurrencyItems;
                    break;
                case "SECTION_FUEL":
                    comparativeList = m_FuelCurrencyItems;
                    break;
                default:
                    comparativeList = new List<ScrollDataItem>();
                    break;
            }
            if (section.SortMode == StoreOrderingConfiguration.eStoreOrderingSortMode.PRICE_ASCENDING)
            {
                comparativeList.Sort(PriceSortAscending);
            }
            else if (section.SortMode == StoreOrderingConfiguration.eStoreOrderingSortMode.PRICE_DESCENDING)
            {
                comparativeList.Sort(PriceSortDecending);
            }
            // Drops null entries gathered from earlier sections before this section's items are
            // appended.
            sorted.RemoveAll(x => x == null);
            sorted.AddRange(comparativeList);
        }

        return sorted;
    }

    /// <summary>
    /// Orders by priority first, then by cost, both ascending. Packs get priority 0 and hard
    /// currency buttons get 1, so packs lead. Items with no recognized button get cost -1 and come
    /// before packs of the same priority. Example: a pack at 4.99, an unknown item and a currency
    /// button at 100 sort as unknown, pack, currency.
    /// </summary>
    private int PriceSortAscending(ScrollDataItem first, ScrollDataItem second)
    {
        StoreItemSortPair firstItem = GetPriceForItem(first, true);
        StoreItemSortPair secondItem = GetPriceForItem(second, true);

        int sortCompare = firstItem.priority.CompareTo(secondItem.priority);
        if (sortCompare == 0)
        {
            sortCompare = firstItem.cost.CompareTo(secondItem.cost);
        }
        return sortCompare;
    }

    /// <summary>
    /// Reverses both comparisons by comparing second against first. Here hard currency buttons get
    /// priority -1 and unrecognized items get cost decimal.MaxValue. So unrecognized items still
    /// lead, then packs from highest price down, then currency buttons.
    /// </summary>
    private int PriceSortDecending(ScrollDataItem first, ScrollDataItem second)
    {
        StoreItemSortPair firstItem = GetPriceForItem(first, false, 0, decimal.MaxValue);
        StoreItemSortPair secondItem = GetPriceForItem(second, false, 0, decimal.MaxValue);

        int sortCompare = secondItem.priority.CompareTo(firstItem.priority);
        if (sortCompare == 0)
        {
            sortCompare = secondItem.cost.CompareTo(firstItem.cost);
        }
        return sortCompare;
    }

    /// <summary>
    /// Returns the default pair for a null item. A stacking item computes its own pair from the
    /// same arguments, and any other item is read through its buttons.
    /// </summary>
    private StoreItemSortPair GetPriceForItem(ScrollDataItem item, bool isAscending, int defaultPriority = 0, decimal defaultPrice = -1)
    {
        if (item == null) { return new StoreItemSortPair() { cost = defaultPrice, priority = defaultPriority }; }

        if (item is StackingScrollDataItem)
        {
            StackingScrollDataItem stackedItem = item as StackingScrollDataItem;
            return stackedItem.SortLayout(isAscending, defaultPriority, defaultPrice);
        }
        else
        {
            return GetStoreItemSortPair(item, isAscending, defaultPriority, defaultPrice);
        }
    }
    /// <summary>
    /// Looks in the item's children for a pack button first and uses its Price with priority 0.
    /// Failing that, it uses a hard currency button's HardCurrencyPrice with priority 1 when
    /// ascending and -1 when descending. Failing both, it returns the supplied defaults. The
    /// priority sign keeps currency buttons after packs in either direction.
    /// </summary>
    public static StoreItemSortPair GetStoreItemSortPair(ScrollDataItem item, bool isAscending, int defaultPriority = 0, decimal defaultPrice = -1)
    {
        BaseStorePackButton pack = item.GetComponentInChildren<BaseStorePackButton>();
        if (pack == null)
        {
            HardCurrencyStoreButton currencyButton = item.GetComponentInChildren<HardCurrencyStoreButton>();
            if (currencyButton != null)
            {
                int priority = -1;
                if (isAscending)
                {
                    priority = 1;
                }
                return new StoreItemSortPair() { cost = currencyButton.HardCurrencyPrice, priority = priority };
            }
        }
        else
        {
            return new StoreItemSortPair() { cost = pack.Price, priority = 0 };
        }
        return new StoreItemSortPair() { cost = defaultPrice, priority = defaultPriority };
    }

    /// <summary>
    /// Sort key in which priority is compared before cost.
    /// </summary>
    public struct StoreItemSortPair
    {
        public decimal cost;
        public int priority;
    }
}
