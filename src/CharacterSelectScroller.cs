using TelraTia.BBDrift;
using TelraTia.BBDrift.Character;
using TelraTia.BBDrift.Configs;
using static TelraTia.BBDrift.CarUtilities;
using System;
using System.Collections.Generic;
using UnityEngine;

public class CharacterSelectScroller : ScrollData
{
    /// <summary>
    /// Reorders the list the base refresh left behind; clearing and re-adding keeps the same list
    /// instance.
    /// </summary>
    public override void RefreshComponentList()
    {
        base.RefreshComponentList();
        List<ScrollDataItem> tempList = new List<ScrollDataItem>();
        // Sort by locked status, highest level first
        tempList = SortScrollItemsByEvolution(m_ComponentList);

        m_ComponentList.Clear();
        m_ComponentList.AddRange(tempList);
    }

    private List<ScrollDataItem> SortScrollItemsByEvolution(List<ScrollDataItem> items)
    {
        List<ScrollDataItem> result = new List<ScrollDataItem>();
        List<ScrollDataItem> workingList = new List<ScrollDataItem>(items);

        eCars[] carArray = (eCars[])Enum.GetValues(typeof(eCars));

        List<eCars> lockedCars = new List<eCars>();
        List<eCars> unlockedCars = new List<eCars>();
        // Separate cars into unlocked and locked, meaning they have been unlocked yet
        for (int i = 0; i < carArray.Length; ++i)
        {
            if (!SingletonComponent<PlayerCarsDataManager>.Instance.HasUnlockedCharacter(carArray[i]))
            {
                lockedCars.Add(carArray[i]);
            }
            else    // Then sort the unlocked cars further, based on highest level
            {
                unlockedCars.Add(carArray[i]);
            }
        }
        // Quick sort unlocked cars by level
        unlockedCars.Sort(delegate (eCars y, eCars x)
        {
            return SingletonComponent<PlayerCarsDataManager>.Instance.RankingScore(x).
                CompareTo(SingletonComponent<PlayerCarsDataManager>.Instance.RankingScore(y));
        });

        // Quicksort locked cars by ranking score as well
        lockedCars.Sort(delegate (eCars y, eCars x)
        {
            return SingletonComponent<PlayerCarsDataManager>.Instance.RankingScore(y).
               CompareTo(SingletonComponent<PlayerCarsDataManager>.Instance.RankingScore(x));
        });

        // Put unlocked characters first
        for (int i = 0; i < unlockedCars.Count; ++i)
        {
            // Each car takes only the first item whose panel shows it; breaking right after the
            // removal keeps the index loop valid. Every item needs a CharacterPanel, inactive ones
            // included, or this throws.
            for (int j = 0; j < workingList.Count; ++j)
            {
                if (unlockedCars[i] == workingList[j].GetComponentInChildren<CharacterPanel>(true).Character)
                {
                    result.Add(workingList[j]);
                    workingList.Remove(workingList[j]);
                    break;
                }
            }
        }

        // Put locked characters after them
        for (int i = 0; i < lockedCars.Count; ++i)
        {
            for (int j = 0; j < workingList.Count; ++j)
            {
                eCars vehicle = workingList[j].GetComponentInChildren<CharacterPanel>(true).Character;
                // Locked cars missing from either config are deactivated and dropped rather than
                // shown as locked slots.
                if (lockedCars[i] == vehicle)
                {
                    // Characters which actually exist as purchasable in game go into the locked slots
                    if (SingletonComponent<PlayerCarsDataManager>.Instance.Config.Cars.ContainsKey(vehicle) &&
                        Singleton<CharacterPurchasingDataManager>.Instance.Config.Data.Characters.Exists(x => x.Car == vehicle))
                    {
                        result.Add(workingList[j]);
                    }
                    else
                    {
                        // Disable character objects that are not purchasable, they are just placeholders in the inspector
                        workingList[j].gameObject.SetActive(false);
                    }
                    workingList.Remove(workingList[j]);
                    break;
                }
            }
        }

        // Items still in workingList, such as a second panel for the same car, are left out of the
        // result but stay active.
        return result;
    }
}
