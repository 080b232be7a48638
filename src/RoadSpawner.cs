/*
 * Plans the road ahead as a list of sections and hands them one at a time to RoadPieceGenerator as
 * the player approaches. SetRoadSections fills the plan from the generator's current length up to
 * the robot-mode distance. Each section type is picked from a pool of indices (-1 for a straight,
 * otherwise a curve config), and the index just used is held out of the next pick.
 * UpdateRoadSpawner spawns the next due section and corrects later start distances when a curve's
 * real length differs from its plan. It also extends the plan when the last section is spawned
 * before robot mode is reached. Initialize must run first, since it sets the randomizer and
 * configuration.
 */
using UnityEngine;
using System.Collections.Generic;
using TelraTia.BBDrift.Common;
using TelraTia.SeededRandom;

/// <summary>
/// Spawns the road as the player roles forward.
/// </summary>
public class RoadSpawner : MonoBehaviour, ISeed
{
    /// <summary>
    /// One planned stretch of road. CurveIndex is STRAIGHT_SECTION_INDEX (-1) for a straight,
    /// otherwise an index into m_ServerConfig.CurveConfigs. Because this is a struct, changing a
    /// stored entry means copying it out, editing it and writing it back, as ShiftStartDistances
    /// does.
    /// </summary>
    protected struct sRoadSection
    {
        /// <summary>
        /// The curve ID from the server configuration.
        /// </summary>
        public int CurveIndex;
        /// <summary>
        /// The distance at which this section begins.
        /// </summary>
        public float StartDistance;
        /// <summary>
        /// The distance that this section spans.
        /// </summary>
        public float SectionLength;
        /// <summary>
        /// The lane directions within this section.
        /// </summary>
        public RoadPiece.sLaneDirections LaneDirections;

        public sRoadSection(int curveIndex, float startDistance, float sectionLength, RoadPiece.sLaneDirections laneDirections)
        {
            CurveIndex = curveIndex;
            StartDistance = startDistance;
            SectionLength = sectionLength;
            LaneDirections = laneDirections;
        }
    }

    //
    // Constants
    //
    protected const int STRAIGHT_SECTION_INDEX = -1;
    /// <summary>
    /// A planned section spawns once the player is within this distance of its start; for example,
    /// a section starting at 1000 spawns once the player passes 800.
    /// </summary>
    protected const float SECTION_SPAWN_THRESHOLD = 200f;
    /// <summary>
    /// Upper bound on the combined up and down lanes that a lane gain in AddStraightSection may
    /// reach.
    /// </summary>
    protected const int MAX_NUM_LANES = 6;

    /// <summary>
    /// The piece generator.
    /// </summary>
    [SerializeField]
    protected RoadPieceGenerator m_RoadPieceGenerator;

    //
    // Members
    //
    protected readonly RoadPiece.sLaneDirections DEFAULT_LANE_DIRECTIONS = new RoadPiece.sLaneDirections(2, 2);

    /// <summary>
    /// Server-provided configuration.
    /// </summary>
    protected RoadConfig m_ServerConfig;
    /// <summary>
    /// The instanced seeded randomizer.
    /// </summary>
    protected TelraTia.SeededRandom.Random m_Random;
    /// <summary>
    /// Lits of future road sections.
    /// </summary>
    protected List<sRoadSection> m_RoadSections = new List<sRoadSection>();
    /// <summary>
    /// Currently spawned distance.
    /// </summary>
    protected float m_SpawnedDistance = -1;
    /// <summary>
    /// Distance at which to switch to robot mode.
    /// </summary>
    protected float m_NextRobotModeDistance;

    /// <summary>
    /// Initializes the road spawner.
    /// </summary>
    /// <param name="parentRandom">Parent seeded randomizer.</param>
    /// <param name="serverConfig">The road configuration.</param>
    /// <param name="mainCamera">The rendering camera.</param>
    public void Initialize(TelraTia.SeededRandom.Random parentRandom, RoadConfig serverConfig, Camera mainCamera)
    {
        SeedRandom(parentRandom);

        m_ServerConfig = serverConfig;

        // The generator gets this spawner's randomizer as its parent, not parentRandom.
        m_RoadPieceGenerator.Initialize(m_Random, m_ServerConfig, mainCamera);
    }

    /// <summary>
    /// Sets a new set of road sections.
    /// </summary>
    /// <param name="nextRobotModeDistance">The distance at which robot mode begins.</param>
    public void SetRoadSections(float nextRobotModeDistance)
    {
        m_NextRobotModeDistance = nextRobotModeDistance;
        // Any unspawned sections from an earlier plan are dropped. New sections start where the
        // generated road currently ends, with two lanes each way.
        m_RoadSections.Clear();

        float startDistance = m_RoadPieceGenerator.TotalRoadLength;
        RoadPiece.sLaneDirections laneDirections = DEFAULT_LANE_DIRECTIONS;

        // The first pick is removed from the pool so GenerateRoadSections cannot choose the same
        // index for the section after it.
        List<int> sectionIndeces = GetSectionIndeces();
        int firstSectionIndex = sectionIndeces[m_Random.Range(0, sectionIndeces.Count)];
        sectionIndeces.Remove(firstSectionIndex);

        GenerateRoadSections(startDistance, laneDirections, firstSectionIndex, sectionIndeces);
    }

    /// <summary>
    /// Update the road spawner.
    /// </summary>
    /// <param name="playerDistance">The distance traveled by the player.</param>
    public void UpdateRoadSpawner(float playerDistance)
    {
        // Spawns at most one section per call; the loop breaks after the first section that is
        // due, not yet spawned and before robot mode.
        for (int i = 0; i < m_RoadSections.Count; ++i)
        {
            if (playerDistance + SECTION_SPAWN_THRESHOLD > m_RoadSections[i].StartDistance)
            {
                // Sections starting at or before the last spawned start were already handed to the
                // generator; the initial -1 lets a section at distance 0 through.
                if (m_SpawnedDistance < m_RoadSections[i].StartDistance)
                {
                    if (m_RoadSections[i].StartDistance < m_NextRobotModeDistance)
                    {
                        float sectionLength = m_RoadSections[i].SectionLength;
                        int curveIndex = m_RoadSections[i].CurveIndex;

                        // We've reached the robot mode part of the road: adjust section length to end the road exactly where robot mode begins
                        if (m_RoadSections[i].StartDistance + sectionLength > m_NextRobotModeDistance)
                        {
                            // Trims the section so the road ends exactly at
                            // m_NextRobotModeDistance; for example, start 900 and length 300 with
                            // robot mode at 1000 gives 100.
                            sectionLength = m_NextRobotModeDistance - m_RoadSections[i].StartDistance;

                            // If this is a curve section, force a straight section if the new section length is too short
                            if (curveIndex != STRAIGHT_SECTION_INDEX)
                            {
                                float minCurveSectionLengthRange = m_ServerConfig.CurveConfigs[curveIndex].SectionLengthRange.Min;
                                // A trimmed remainder below the curve's minimum length is built as
                                // a straight instead; the stored CurveIndex is left unchanged.
                                if (sectionLength < minCurveSectionLengthRange)
                                {
                                    curveIndex = STRAIGHT_SECTION_INDEX;
                                }
                            }
                        }

                        if (curveIndex == STRAIGHT_SECTION_INDEX)
                        {
                            // The previous section's lanes are the start and the next section's
                            // lanes are the end, so a lane-change piece can be added at either
                            // end. The first section starts from the defaults, and the last ends
                            // with its own lanes.
                            RoadPiece.sLaneDirections startLaneDirections = DEFAULT_LANE_DIRECTIONS;
                            if (i > 0)
                            {
                                startLaneDirections = m_RoadSections[i - 1].LaneDirections;
                            }
                            RoadPiece.sLaneDirections endLaneDirections = m_RoadSections[i].LaneDirections;
                            if (i < m_RoadSections.Count - 1)
                            {
                                endLaneDirections = m_RoadSections[i + 1].LaneDirections;
                            }
                            m_RoadPieceGenerator.GenerateStaightSection(sectionLength, startLaneDirections, m_RoadSections[i].LaneDirections, endLaneDirections);
                        }
                        else
                        {
                            // A curve comes from random control points, so its generated length
                            // can differ from the planned one. Later sections are shifted by the
                            // difference so their starts still line up.
                            float actualSectionLength = m_RoadPieceGenerator.GenerateCurveSection(
                                m_ServerConfig.CurveConfigs[curveIndex], sectionLength, m_RoadSections[i].LaneDirections);

                            ShiftStartDistances(i, actualSectionLength);
                        }
                        // Marks this start as spawned so the next call moves on to a later
                        // section.
                        m_SpawnedDistance = m_RoadSections[i].StartDistance;

                        if (i == m_RoadSections.Count - 1)
                        {
                            // When the final planned section is spawned and still ends before
                            // robot mode, more sections are planned from its end.
                            if (m_RoadSections[i].StartDistance + m_RoadSections[i].SectionLength < m_NextRobotModeDistance)
                            {
                                AppendRoadSections();
                            }
                        }

                        break;
                    }
                }
            }
        }

        // Runs on every call, whether or not a section spawned, to release pieces behind the
        // player and refresh texture visibility.
        m_RoadPieceGenerator.UpdateRoadPieceGenerator(playerDistance);
    }

    /// <summary>
    /// Instances a new randomizer from the root parent and sets up the object with it.
    /// </summary>
    /// <param name="random">The parent randomizer.</param>
    public void SeedRandom(TelraTia.SeededRandom.Random random)
    {
        m_Random = random.GetRandomInstance(this);
    }

    /// <summary>
    /// Seed offset for this script: 0.
    /// </summary>
    /// <returns></returns>
    public int GetSeedOffset()
    {
        return 0;
    }

    /// <summary>
    /// A zero sectionLength asks for a random length and a random lane gain. A non-zero length, as
    /// used for trims and lane-change gaps, keeps the lanes unchanged. Both ref values are written
    /// back for the caller.
    /// </summary>
    protected void AddStraightSection(ref float sectionLength, float startDistance, ref RoadPiece.sLaneDirections laneDirections)
    {
        if (sectionLength == 0)
        {
            int laneMomentum = 0;
            // One roll against cumulative chances. For example, a single chance of 0.2 and a
            // double chance of 0.1 give +1 for rand up to 0.2, +2 up to 0.3, and no gain
            // otherwise.
            float rand = m_Random.value;
            if (rand <= m_ServerConfig.SingleLaneGainChance)
            {
                ++laneMomentum;
            }
            else if (rand <= m_ServerConfig.SingleLaneGainChance + m_ServerConfig.DoubleLaneGainChance)
            {
                laneMomentum += 2;
            }

            int laneLimitDelta = (MAX_NUM_LANES - laneDirections.TotalLanes);
            // Capped by the room left under MAX_NUM_LANES: with 5 lanes the cap is 1, and with 6
            // no lane is added.
            laneMomentum = Mathf.Min(laneLimitDelta, laneMomentum);

            if (laneMomentum == 1)
            {
                bool isAddingDownLane = false;

                // With room for more than one lane, UpLaneDirectionChance decides. With room for
                // exactly one, an up lane is added only while there are fewer than 3 up lanes,
                // otherwise a down lane.
                if (laneLimitDelta > 1)
                {
                    isAddingDownLane = (m_Random.value <= m_ServerConfig.UpLaneDirectionChance);
                }
                else
                {
                    isAddingDownLane = (laneDirections.NumUpLanes < 3);
                }

                if (isAddingDownLane)
                {
                    ++laneDirections.NumUpLanes;
                }
                else
                {
                    ++laneDirections.NumDownLanes;
                }
            }
            else if (laneMomentum == 2)
            {
                // A double gain adds one lane in each direction, so two each way become three each
                // way.
                ++laneDirections.NumDownLanes;
                ++laneDirections.NumUpLanes;
            }

            sectionLength = m_Random.Range(m_ServerConfig.StraightSectionLength.Min, m_ServerConfig.StraightSectionLength.Max);
        }

        sRoadSection roadSection = new sRoadSection(STRAIGHT_SECTION_INDEX, startDistance, sectionLength, laneDirections);
        m_RoadSections.Add(roadSection);
    }

    /// <summary>
    /// First drops lanes above the curve's MaxNumLanes, reducing only an excess of 1 or 2. The
    /// length is then drawn from the curve's SectionLengthRange, replacing any value passed in.
    /// </summary>
    protected void AddCurveSection(ref float sectionLength, float startDistance, int curveIndex, ref RoadPiece.sLaneDirections laneDirections)
    {
        int laneDelta = (laneDirections.TotalLanes - m_ServerConfig.CurveConfigs[curveIndex].MaxNumLanes);
        if (laneDelta > 0)
        {
            if (laneDelta == 1)
            {
                // When one lane over, the larger direction loses a lane, or a random one when both
                // are equal; for example, 3 down and 2 up with a limit of 4 become 2 and 2.
                if (laneDirections.NumDownLanes == laneDirections.NumUpLanes)
                {
                    if (m_Random.value <= m_ServerConfig.UpLaneDirectionChance)
                    {
                        --laneDirections.NumDownLanes;
                    }
                    else
                    {
                        --laneDirections.NumUpLanes;
                    }
                }
                else if (laneDirections.NumDownLanes > laneDirections.NumUpLanes)
                {
                    --laneDirections.NumDownLanes;
                }
                else
                {
                    --laneDirections.NumUpLanes;
                }
            }
            else if (laneDelta == 2)
            {
                --laneDirections.NumDownLanes;
                --laneDirections.NumUpLanes;
            }
        }
        sectionLength = m_Random.Range(m_ServerConfig.CurveConfigs[curveIndex].SectionLengthRange.Min, m_ServerConfig.CurveConfigs[curveIndex].SectionLengthRange.Max);

        sRoadSection roadSection = new sRoadSection(curveIndex, startDistance, sectionLength, laneDirections);
        m_RoadSections.Add(roadSection);
    }

    /// <summary>
    /// Records a spawned section's real length and moves every later start by the difference; for
    /// example, a planned 100 and an actual 112 push all later sections 12 further.
    /// </summary>
    protected void ShiftStartDistances(int currentIndex, float actualSectionLength)
    {
        sRoadSection roadSection = m_RoadSections[currentIndex];
        float sectionLengthDelta = actualSectionLength - roadSection.SectionLength;

        roadSection.SectionLength = actualSectionLength;
        m_RoadSections[currentIndex] = roadSection;

        for (int i = currentIndex + 1; i < m_RoadSections.Count; ++i)
        {
            roadSection = m_RoadSections[i];
            roadSection.StartDistance += sectionLengthDelta;
            m_RoadSections[i] = roadSection;
        }
    }

    protected void AppendRoadSections()
    {
        // Continues from the end of the last planned section with its lanes, holding its index out
        // of the first pick so the type does not repeat across the join.
        sRoadSection roadSection = m_RoadSections[m_RoadSections.Count - 1];
        RoadPiece.sLaneDirections laneDirections = roadSection.LaneDirections;
        float startDistance = roadSection.StartDistance + roadSection.SectionLength;

        List<int> sectionIndeces = GetSectionIndeces();
        sectionIndeces.Remove(roadSection.CurveIndex);
        int firstSectionIndex = sectionIndeces[m_Random.Range(0, sectionIndeces.Count)];
        sectionIndeces.Remove(firstSectionIndex);
        // The held-out index returns to the pool for later picks.
        sectionIndeces.Add(roadSection.CurveIndex);

        GenerateRoadSections(startDistance, laneDirections, firstSectionIndex, sectionIndeces);
    }

    protected void GenerateRoadSections(float startDistance, RoadPiece.sLaneDirections laneDirections, int firstSectionIndex, List<int> sectionIndeces)
    {
        // The smallest curve minimum decides when the remainder before robot mode is too short for
        // any curve. With no curve configs it stays float.MaxValue, so a single straight fills the
        // rest.
        float minimumSectionLenth = float.MaxValue;
        for (int i = 0; i < m_ServerConfig.CurveConfigs.Count; ++i)
        {
            if (m_ServerConfig.CurveConfigs[i].SectionLengthRange.Min < minimumSectionLenth)
            {
                minimumSectionLenth = m_ServerConfig.CurveConfigs[i].SectionLengthRange.Min;
            }
        }

        int curveIndex = firstSectionIndex;
        while (startDistance < m_NextRobotModeDistance)
        {
            float sectionLength = 0;

            if (m_NextRobotModeDistance - startDistance < minimumSectionLenth)
            {
                sectionLength = m_NextRobotModeDistance - startDistance;
                curveIndex = STRAIGHT_SECTION_INDEX;
            }

            if (curveIndex == STRAIGHT_SECTION_INDEX)
            {
                AddStraightSection(ref sectionLength, startDistance, ref laneDirections);
            }
            else
            {
                // When the curve would drop lanes right after another curve, a straight of twice
                // LaneChangeLength with the old lanes is planned first, so the lane drop happens
                // on that straight.
                if (laneDirections.TotalLanes - m_ServerConfig.CurveConfigs[curveIndex].MaxNumLanes > 0)
                {
                    if (m_RoadSections.Count > 0 && m_RoadSections[m_RoadSections.Count - 1].CurveIndex != STRAIGHT_SECTION_INDEX)
                    {
                        sectionLength = m_ServerConfig.LaneChangeLength * 2;
                        AddStraightSection(ref sectionLength, startDistance, ref laneDirections);
                        startDistance += sectionLength;
                    }
                }

                AddCurveSection(ref sectionLength, startDistance, curveIndex, ref laneDirections);
            }

            // sectionLength was set through ref by the Add call above.
            startDistance += sectionLength;

            // The index just used is added back only after the next one is chosen, so the next
            // pick differs from it.
            int nextSectionIndex = sectionIndeces[m_Random.Range(0, sectionIndeces.Count)];
            sectionIndeces.Remove(nextSectionIndex);
            sectionIndeces.Add(curveIndex);

            curveIndex = nextSectionIndex;
        }
    }

    /// <summary>
    /// Builds the pool: -1 for a straight followed by each curve config index; for example, three
    /// curve configs give -1, 0, 1, 2.
    /// </summary>
    protected List<int> GetSectionIndeces()
    {
        List<int> sectionIndeces = new List<int>();
        sectionIndeces.Add(STRAIGHT_SECTION_INDEX);
        for (int i = 0; i < m_ServerConfig.CurveConfigs.Count; ++i)
        {
            sectionIndeces.Add(i);
        }

        return sectionIndeces;
    }
}
