using System.Collections.Generic;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameModes;
using TelraTia.SeededRandom;
using UnityEngine;
using GameModes = TelraTia.BBDrift.GameModes;
using Random = TelraTia.SeededRandom.Random;

public class SegmentDataManager : Singleton<SegmentDataManager>, ISeed
{
    private const char SEPARATOR = '-';
    private const float MIN_LIST_SIZE_TO_INSERT = 3;
    private const float SPACING_SEGMENT_INTERVAL = 10.0f;
    private const int DEFAULT_FINAL_BOSS_DIFFICULTY = 25;

    public struct sSegmentDifficulty
    {
        public string SegmentName;
        public MinMaxInt Difficulty;

        public sSegmentDifficulty(string segmentName, MinMaxInt difficulty)
        {
            this.SegmentName = segmentName;
            this.Difficulty = difficulty;
        }

    }


    private Random m_Random;

    private Dictionary<string, List<sSegmentDifficulty>> m_AvailableSegmentBags = new Dictionary<string, List<sSegmentDifficulty>>();
    private Dictionary<string, List<sSegmentDifficulty>> m_ShownSegments = new Dictionary<string, List<sSegmentDifficulty>>();

    // This is a seperate story for segments because they dont have to 
    // conform to the same types of rules as the other segments
    private Dictionary<string, List<sSegmentDifficulty>> m_AvailableSpacingSegments = new Dictionary<string, List<sSegmentDifficulty>>();
    // We need to keep track of the ones in use so the check later on works 
    private Dictionary<string, List<string>> m_SpacingSegmentInUse = new Dictionary<string, List<string>>();


    private int m_CurrentDifficulty = 1;
    private Dictionary<string, int> m_CurrentGameModeDifficulty = new Dictionary<string, int>();
    // difficulty to spacing segments in a 1:10 ratio
    // a dictionary is used so each game mode can have their own spacing segment
    // logic
    private Dictionary<string, List<int>> m_NumberOfSpacingSegmentTable = new Dictionary<string, List<int>>();
    // the segments that can be used when a spacing segment is to be inserted
    // these can also be in the longshot list, etc.
    private Dictionary<string, List<string>> m_AvailableSpacingSegmentKeys = new Dictionary<string, List<string>>();

    private int m_FinalBossDifficulty = DEFAULT_FINAL_BOSS_DIFFICULTY;

    private bool m_IsInitialLoad = true;  // the data is being loaded into this manager for the first time.

    public Random Random
    {
        get
        {
            if (m_Random == null)
            {
                m_Random = Root.GetRandomInstance(this);
            }
            return m_Random;
        }
    }

    private int Difficulty
    {
        get
        {
            if (!BossDataManager.IsInstanceNull)
            {
                m_CurrentDifficulty = BossDataManager.Instance.DifficultyLevel;
            }

            return m_CurrentDifficulty;
        }
    }

    private int FinalBossDifficulty
    {
        get
        {
            if (!BossDataManager.IsInstanceNull)
            {
                m_FinalBossDifficulty = BossDataManager.Instance.FinalBossDifficulty;
            }

            return m_FinalBossDifficulty;
        }
    }

    public void LoadSpacingSegmentLists(Dictionary<string, List<string>> lists)
    {
        m_AvailableSpacingSegmentKeys = new Dictionary<string, List<string>>();
        foreach (var list in lists)
        {
            var spacingSegments = new List<string>();
            for (var segmentIndex = 0; segmentIndex < list.Value.Count; segmentIndex++)
            {
                spacingSegments.Add(SegmentPathToAssetName(list.Value[segmentIndex]));
            }

            m_AvailableSpacingSegmentKeys.Add(list.Key, spacingSegments);
        }
    }

    public void LoadNumberOfSpacingSegmentTable(Dictionary<string, List<int>> lists)
    {
        m_NumberOfSpacingSegmentTable = new Dictionary<string, List<int>>(lists);
    }

    public void SetGameModeDifficulty(GameModes.eGameModeStateId state, GameModes.eBiomeId biome, int difficulty)
    {
        string key = GetGameModeKey(state, biome);

        if (m_CurrentGameModeDifficulty.ContainsKey(key))
        {
            if (m_CurrentGameModeDifficulty[key] != difficulty)
            {
                m_CurrentGameModeDifficulty[key] = difficulty;

                RefreshBaggedList(key);
            }
        }
        else
        {
            Debug.LogError("Game mode key: (" + key + ") does not exist! Make sure this class is initialized before setting difficulty.");
        }
    }

    public void OnLoadingManagerDone()
    {
        List<string> allSegmentKeys = new List<string>(m_AvailableSegmentBags.Keys);
        // load in segments that we need at least up to the further difficulty
        // requirement
        MinMaxInt difficultyRange = new MinMaxInt(Difficulty, Difficulty + RunProgression.NumAdditionalDifficultiesToLoad);

        // this is the first time all of the segments will be loaded. All we need to do is pull names from the 
        // loading manager to create our bag lists.
        if (m_IsInitialLoad)
        {
            // get all initial names
            foreach (string key in allSegmentKeys)
            {
                KeyValuePair<GameModes.eGameModeStateId, GameModes.eBiomeId> modeBiomePair = GetGameModeAndBiomeFromKey(key);

                List<sSegmentDifficulty> names = SingletonComponent<LoadingManager>.Instance.GetSegmentNameAndDifficultyByType(modeBiomePair.Key, modeBiomePair.Value, GameModeState.eTransitionState.MAIN, difficultyRange);
                Shuffle(ref names);
                m_AvailableSegmentBags[key] = names;
                m_ShownSegments[key] = new List<sSegmentDifficulty>();
            }

            // do the same for spacing segments
            foreach (var spacingSegmentKeyPair in m_AvailableSpacingSegmentKeys)
            {
                m_AvailableSpacingSegments.Add(
                    spacingSegmentKeyPair.Key,
                    SingletonComponent<LoadingManager>.Instance.GetSegments(spacingSegmentKeyPair.Value));

                m_SpacingSegmentInUse.Add(spacingSegmentKeyPair.Key, new List<string>());
            }
        }
        else
        {
            // on subsequent loadings, set the difficulty back to map the order 0 then refresh the list
            foreach (string key in allSegmentKeys)
            {
                if (m_CurrentGameModeDifficulty.ContainsKey(key))
                {
                    m_CurrentGameModeDifficulty[key] = 0;
                }
            }
        }

        // on the initial load, as well as subsequent ones, determine the current name list and add potentially new segments
        // scan the list to add any new names
        foreach (string key in allSegmentKeys)
        {
            KeyValuePair<GameModes.eGameModeStateId, GameModes.eBiomeId> modeBiomePair = GetGameModeAndBiomeFromKey(key);

            List<sSegmentDifficulty> names = SingletonComponent<LoadingManager>.Instance.GetSegmentNameAndDifficultyByType(modeBiomePair.Key, modeBiomePair.Value, GameModeState.eTransitionState.MAIN, difficultyRange);
            for (int i = 0; i < names.Count; i++)
            {
                bool needsToBeAdded = !m_AvailableSegmentBags[key].Exists(x => x.SegmentName == names[i].SegmentName);
                bool isAlreadyShowed = m_ShownSegments[key].Exists(x => x.SegmentName == names[i].SegmentName);

                if (needsToBeAdded && !isAlreadyShowed)
                {
                    m_AvailableSegmentBags[key].Add(names[i]);
                }
            }

            // refresh the bagged list to account for the game mode difficulty
            RefreshBaggedList(key);
        }

        m_IsInitialLoad = false;
    }

    #region PRIVATE

    protected override void Initialize()
    {
        // This is initialized here because the loading manager doesn't load
        // until after the game state states start initializing. So the dictionaries
        // would have never got populated and the bagged lists created.
        // Also, for live operations, we need to do the same such that the copy lists can 
        // appropriately get reset.
        m_CurrentGameModeDifficulty = new Dictionary<string, int>();

        m_Random = Root.GetRandomInstance(this);

        foreach (GameModes.eGameModeStateId state in GameModes.eGameModeStateId.CHASE_STATE.Values)
        {
            foreach (GameModes.eBiomeId biome in (GameModes.eBiomeId[])System.Enum.GetValues(typeof(GameModes.eBiomeId)))
            {
                string key = GetGameModeKey(state, biome);

                m_CurrentGameModeDifficulty.Add(key, 0);
                m_AvailableSegmentBags.Add(key, new List<sSegmentDifficulty>());
                m_ShownSegments.Add(key, new List<sSegmentDifficulty>());
            }
        }

        m_IsInitialLoad = true;

        base.Initialize();
    }

    public override void Clear()
    {
        base.Clear();

        m_CurrentGameModeDifficulty.Clear();
    }

    public Segment GetSegment(GameModes.eGameModeStateId state, GameModes.eBiomeId biome, GameModeState.eTransitionState transition)
    {
        sSegmentDifficulty? segmentNameAndDifficulty = null;
        Segment segment = null;

        string currentKey = GetGameModeKey(state, biome);

        // A bag of a single segment is emptied before that segment is shown: refill it now
        if (m_AvailableSegmentBags[currentKey].Count == 0)
        {
            ResetShownedList(currentKey);
        }

        if (m_AvailableSegmentBags[currentKey].Count > 0)
        {
            segmentNameAndDifficulty = m_AvailableSegmentBags[currentKey][0];
            m_AvailableSegmentBags[currentKey].Remove(segmentNameAndDifficulty.Value);

            segment = SingletonComponent<LoadingManager>.Instance.GetSegment(segmentNameAndDifficulty.Value.SegmentName);
        }

        // At the end of each loop, if the bagged list is empty, refill it
        if (m_AvailableSegmentBags[currentKey].Count == 0)
        {
            ResetShownedList(currentKey);
        }

        // We need to add the segment into the shown list later so we can look for
        // spacing segments
        if (segment != null && !segment.m_IsSingleSpawn)
        {
            m_ShownSegments[currentKey].Add(segmentNameAndDifficulty.Value);
        }

        return segment;
    }

    public void UnloadSegment(Segment segment)
    {
        // if we unload a segment, that means we no longer need it in the bagged list
        List<string> allKeys = new List<string>(m_AvailableSegmentBags.Keys);
        foreach (string key in allKeys)
        {
            int index = m_AvailableSegmentBags[key].FindIndex(x => x.SegmentName == segment.name);
            if (index >= 0)
            {
                m_AvailableSegmentBags[key].RemoveAt(index);
            }

            index = m_ShownSegments[key].FindIndex(x => x.SegmentName == segment.name);
            if (index >= 0)
            {
                m_ShownSegments[key].RemoveAt(index);
            }
        }
    }

    private void ResetShownedList(string key)
    {
        var l = m_ShownSegments[key];
        Shuffle(ref l);

        // refill the queue
        for (var i = 0; i < l.Count; i++)
        {
            m_AvailableSegmentBags[key].Add(l[i]);
        }
        // clear the currently selected segments
        m_ShownSegments[key].Clear();
    }

    private void InsertSpacingSegments(ref List<sSegmentDifficulty> activeList, ref List<sSegmentDifficulty> shownedList, string key)
    {
        if (!m_AvailableSpacingSegments.ContainsKey(key))
        {
            return;
        }
        var spacingSegments = m_AvailableSpacingSegments[key];
        // Not enough segments exist to create spacing between them.
        int segmentCount = activeList.Count + shownedList.Count;

        if (segmentCount < MIN_LIST_SIZE_TO_INSERT)
        {
            return;
        }

        // find out how many spacing segments to insert
        int baseNumberOfSpacingSegmentsToInsert = 0; // table not defined
        if (m_NumberOfSpacingSegmentTable.ContainsKey(key) &&
            m_NumberOfSpacingSegmentTable[key].Count >= m_CurrentGameModeDifficulty[key] + 1)
        {
            // table defined
            baseNumberOfSpacingSegmentsToInsert = m_NumberOfSpacingSegmentTable[key][m_CurrentGameModeDifficulty[key]];
        }

        var numberOfSpacingSegmentsToInsert = Mathf.RoundToInt(baseNumberOfSpacingSegmentsToInsert * ((float)segmentCount / SPACING_SEGMENT_INTERVAL));
        if (numberOfSpacingSegmentsToInsert <= 0)
        {
            return;
        }

        var maxDistBetweenConsecutive = Mathf.Max(segmentCount / numberOfSpacingSegmentsToInsert, 1);

        for (int i = 0; i < numberOfSpacingSegmentsToInsert; i++)
        {
            int indexToInsert = Random.Range(1, maxDistBetweenConsecutive) + i * maxDistBetweenConsecutive + i;

            if (spacingSegments.Count <= 0)
            {
                break;
            }
            //Select spacing segment randomly from list
            var segment = spacingSegments[Random.Range(0, spacingSegments.Count)];

            if (indexToInsert >= activeList.Count - 1)
            {
                shownedList.Add(segment);
            }
            else
            {
                activeList.Insert(indexToInsert, segment);
            }

            // add to in use list
            spacingSegments.Remove(segment);

            m_SpacingSegmentInUse[key].Add(segment.SegmentName);
        }

        m_AvailableSpacingSegments[key] = spacingSegments;
    }

    private void RefreshBaggedList(string key)
    {
        if (!m_AvailableSegmentBags.ContainsKey(key))
        {
            Debug.LogError("Error in RefreshBaggedList(). Lists were not properly initialized! Missing key : " + key);
            return;
        }

        int nextDifficultyLevel = CurrentDifficultyAtGameModeKey(key);

        var currentList = m_AvailableSegmentBags[key];
        var shownedList = m_ShownSegments[key];

        var toRemove = new List<sSegmentDifficulty>();
        var toMove = new List<sSegmentDifficulty>();

        for (var i = 0; i < currentList.Count; i++)
        {
            var segmentIsSpacingSegment = false;
            if (m_SpacingSegmentInUse.ContainsKey(key))
            {
                segmentIsSpacingSegment = m_SpacingSegmentInUse[key].Contains(currentList[i].SegmentName);
            }

            // segment is spacing segment
            if (segmentIsSpacingSegment)
            {
                // Move into spacing segment list (This is so we now search into the spacing segment list to refil this one)
                toMove.Add(currentList[i]);

                // jump
                continue;
            }

            if (currentList[i].Difficulty.Min <= nextDifficultyLevel && nextDifficultyLevel <= currentList[i].Difficulty.Max)
            {
                // nothing changed
                continue;
            }

            // nothing matched, remove from list
            toRemove.Add(currentList[i]);
        }

        // move the spacing segments back into the available spacing segment map
        foreach (var segmentToMove in toMove)
        {
            currentList.Remove(segmentToMove);
            m_AvailableSpacingSegments[key].Add(segmentToMove);
        }
        toMove.Clear();

        // Remove the normal segments that no longer apply        
        foreach (var segmentToRemove in toRemove)
        {
            currentList.Remove(segmentToRemove);
        }
        toRemove.Clear();


        // now that the current segment list has been filtered, do the exact same for the shown
        // list.

        for (var i = 0; i < shownedList.Count; i++)
        {
            var segmentIsSpacingSegment = false;
            if (m_SpacingSegmentInUse.ContainsKey(key))
            {
                segmentIsSpacingSegment = m_SpacingSegmentInUse[key].Contains(shownedList[i].SegmentName);
            }

            // segment is spacing segment
            if (segmentIsSpacingSegment)
            {
                // Move into spacing segment list (This is so we now search into the spacing segment list to refil this one)
                toMove.Add(shownedList[i]);

                // jump
                continue;
            }

            if (shownedList[i].Difficulty.Min <= nextDifficultyLevel && nextDifficultyLevel <= shownedList[i].Difficulty.Max)
            {
                // nothing changed
                continue;
            }

            // nothing matched, remove from list
            toRemove.Add(shownedList[i]);
        }

        // move the spacing segments back into the available spacing segment map
        foreach (var segmentToMove in toMove)
        {
            shownedList.Remove(segmentToMove);
            m_AvailableSpacingSegments[key].Add(segmentToMove);
        }
        toMove.Clear();

        // Remove the normal segments that no longer apply        
        foreach (var segmentToRemove in toRemove)
        {
            shownedList.Remove(segmentToRemove);
        }
        toRemove.Clear();

        // now scan the loaded segment list for unique names not in our list. Add those in.
        KeyValuePair<GameModes.eGameModeStateId, GameModes.eBiomeId> modeBiomePair = GetGameModeAndBiomeFromKey(key);

        List<Segment> newSegments = SingletonComponent<LoadingManager>.Instance.GetSegmentsByTypeForMinDifficulty(modeBiomePair.Key, modeBiomePair.Value, nextDifficultyLevel);
        if (newSegments != null && newSegments.Count > 0)
        {
            for (int i = 0; i < newSegments.Count; i++)
            {
                // check to see if it is already in our lists
                bool isInAvailableList = currentList.Exists(x => x.SegmentName == newSegments[i].name);
                bool isAlreadyShown = shownedList.Exists(x => x.SegmentName == newSegments[i].name);

                if (!isInAvailableList && !isAlreadyShown)
                {
                    currentList.Add(new sSegmentDifficulty(newSegments[i].name, newSegments[i].m_Difficulty));
                }
            }

            Shuffle(ref currentList);
        }

        InsertSpacingSegments(ref currentList, ref shownedList, key);

        m_AvailableSegmentBags[key] = currentList;
        m_ShownSegments[key] = shownedList;
    }

    private int CurrentDifficultyAtGameModeKey(string key)
    {
        if (m_CurrentGameModeDifficulty.ContainsKey(key))
        {
            return Mathf.Clamp(Difficulty + m_CurrentGameModeDifficulty[key], 1, FinalBossDifficulty);
        }
        else
        {
            return Mathf.Clamp(Difficulty, 1, FinalBossDifficulty);
        }
    }

    private string GetGameModeKey(
        GameModes.eGameModeStateId state, GameModes.eBiomeId biome)
    {
        return $"{state}{SEPARATOR}{biome.ToString()}";
    }

    public static KeyValuePair<GameModes.eGameModeStateId, GameModes.eBiomeId> GetGameModeAndBiomeFromKey(string key)
    {
        var splitKey = key.Split(SEPARATOR);
        if (splitKey.Length != 2)
        {
            return new KeyValuePair<GameModes.eGameModeStateId, GameModes.eBiomeId>();
        }

        return new KeyValuePair<GameModes.eGameModeStateId, GameModes.eBiomeId>((GameModes.eGameModeStateId)splitKey[0], (GameModes.eBiomeId)System.Enum.Parse(typeof(GameModes.eBiomeId), splitKey[1]));
    }

    private string SegmentPathToAssetName(string path)
    {
        // Strip to just the name
        var startIndex = path.LastIndexOf('/');
        var name = path.Substring(startIndex + 1);
        name = name.Replace(".asset", string.Empty);
        return name;
    }

    private void Shuffle<T>(ref List<T> list)
    {
        if (list == null || list.Count <= 1) return;

        var n = list.Count;
        while (n > 1)
        {
            n--;
            var k = Random.Range(0, n + 1);
            var value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    public void SeedRandom(Random random)
    {
        m_Random = random.GetRandomInstance(this);
    }

    public int GetSeedOffset()
    {
        return 0;
    }
    #endregion

}
