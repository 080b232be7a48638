/*
 * Maps difficulty thresholds to color ramp profile names in an asset; GetProfileForDifficulty
 * sorts entries by threshold and returns the profile of the highest threshold not above the
 * requested difficulty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "ProgressionColorRampProflie",
                              menuName = "ScriptableObjects/TBBDrift/ProgressionColorRampProfile",
                              order = 1)]
public class ProgressionColorRampProfiles : ScriptableObject
{
    [SerializeField]
    List<sProgressionInfo> m_DifficultyProfiles = new List<sProgressionInfo>();

    [Serializable]
    internal class sProgressionInfo
    {
        [SerializeField]
        public int Difficulty;
        [SerializeField]
        public string ColorRampProfile;
    }

    public string GetProfileForDifficulty(int difficulty)
    {
        // Sorting is in place on every call, and List.Sort is not stable, so among equal
        // thresholds which profile wins is not fixed.
        m_DifficultyProfiles.Sort(SortByDifficulty);
        string returnProfile = string.Empty;
        for (int i = 0; i < m_DifficultyProfiles.Count; i++)
        {
            // E.g. thresholds 0, 5, 10 and difficulty 7: entries 0 and 5 match, the later
            // overwrites, returning the profile at 5; with no match the result stays string.Empty.
            if(m_DifficultyProfiles[i].Difficulty <= difficulty)
            {
                returnProfile = m_DifficultyProfiles[i].ColorRampProfile;
            }
        }

        return returnProfile;
    }

    int SortByDifficulty(sProgressionInfo info1, sProgressionInfo info2)
    {
        return info1.Difficulty - info2.Difficulty;
    }
}
