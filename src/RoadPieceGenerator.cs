using UnityEngine;
using System.Collections.Generic;
using TelraTia.BBDrift.Common;
using TelraTia.SeededRandom;

/// <summary>
/// Generates the road meshes and collider geometry.
/// </summary>
public class RoadPieceGenerator : MonoBehaviour, ISeed
{
    [System.Serializable]
    public struct sRoadCurveConfig
    {
        public string ID;
        public float FinalPointMaxAngle;
        public float CurveLengthMultiplier;
        public float MaxAspect;
        public MinMaxFloat ControlPointDistanceX;
        public MinMaxFloat ControlPointDistanceY;
        public float ControlPointLength;
        public float ControlPointMaxAngle;
        public MinMaxFloat SectionLengthRange;
        public int MaxNumLanes;
    }

    //
    // Constants
    //
    protected const float BACK_BUFFER_DISTANCE = 300f;
    /// <summary>
    /// By how much the culling area extends past the viewport (to prevent texture hiding).
    /// </summary>
    protected const float ROAD_TEXTURE_VISIBILITY_VIEWPORT_MARGIN = 1.2f;
    protected const string STRAIGHT_SECTION_GAMEOBJECT_NAME_FORMAT = "Straight_{0}DOWN_{1}UP_{2}LONG";
    protected const string CURVED_SECTION_GAMEOBJECT_NAME_FORMAT = "{0}_{1}DOWN_{2}UP_{3}LONG";

    /// <summary>
    /// Pool of road objects.
    /// </summary>
    [SerializeField]
    protected RoadObjectPool m_RoadObjectPool;
    /// <summary>
    /// Material of the road edges.
    /// </summary>
    [SerializeField]
    protected Material m_EdgeMaterial;
    /// <summary>
    /// Size (in world units) of the edge texture.
    /// </summary>
    [SerializeField]
    protected Vector2 m_EdgeTextureSize;
    /// <summary>
    /// Material of the road dotted lines.
    /// </summary>
    [SerializeField]
    protected Material m_DottedLineMaterial;
    /// <summary>
    ///  Size (in world units) of the dotted line texture.
    /// </summary>
    [SerializeField]
    protected Vector2 m_DottedLineTextureSize;
    /// <summary>
    /// Material of the road solid lines.
    /// </summary>
    [SerializeField]
    protected Material m_SolidLineMaterial;
    /// <summary>
    /// Size (in world units) of the solid line texture.
    /// </summary>
    [SerializeField]
    protected Vector2 m_SolidLineTextureSize;

    //
    // Members
    //
    /// <summary>
    /// The total length of the road.
    /// </summary>
    protected float m_TotalRoadLength;
    /// <summary>
    /// Instanced seeded randomizer.
    /// </summary>
    protected TelraTia.SeededRandom.Random m_Random;
    /// <summary>
    /// Server-provided road configuration.
    /// </summary>
    protected RoadConfig m_ServerConfig;
    /// <summary>
    /// Last generated point.
    /// </summary>
    protected Vector3 m_LastPoint;
    /// <summary>
    /// List of spawned road pieces.
    /// </summary>
    protected List<RoadPiece> m_RoadPieces = new List<RoadPiece>();
    /// <summary>
    /// Reference to the main camera.
    /// </summary>
    protected Camera m_MainCamera;
    /// <summary>
    /// Collider that matches approximate viewport dimensions.
    /// </summary>
    protected BoxCollider2D m_CameraCollider;

    /// <summary>
    /// The total length of the road.
    /// </summary>
	public float TotalRoadLength
    {
        get
        {
            return m_TotalRoadLength;
        }
    }

    /// <summary>
    /// MonoBehaviour's Awake function.
    /// </summary>
    protected void Awake()
    {

    }

    /// <summary>
    /// Initializes the road generator.
    /// </summary>
    /// <param name="parentRandom">Parent seeded randomizer.</param>
    /// <param name="config">The road configuration.</param>
    /// <param name="mainCamera">The rendering camera.</param>
    public void Initialize(TelraTia.SeededRandom.Random parentRandom, RoadConfig config, Camera mainCamera)
    {
        SeedRandom(parentRandom);

        m_ServerConfig = config;

        m_MainCamera = mainCamera;
        m_CameraCollider = m_MainCamera.gameObject.GetComponent<BoxCollider2D>();
    }

    /// <summary>
    /// Generates a new straight-looking road section.
    /// </summary>
    /// <param name="sectionLength">The length of the new section.</param>
    /// <param name="startLaneDirections">The lane directions at the start of this section.</param>
    /// <param name="middleLaneDirections">In case a lane direction change must be made, this is the part of the road that is changed.</param>
    /// <param name="endLaneDirections">The lane directions at the end of this section.</param>
    public void GenerateStaightSection(float sectionLength, RoadPiece.sLaneDirections startLaneDirections,
        RoadPiece.sLaneDirections middleLaneDirections, RoadPiece.sLaneDirections endLaneDirections)
    {
        Vector2[] controlPoints = new Vector2[4];

        controlPoints[0] = Vector2.zero;

        string sectionName = string.Format(STRAIGHT_SECTION_GAMEOBJECT_NAME_FORMAT,
            startLaneDirections.NumDownLanes, startLaneDirections.NumUpLanes, sectionLength.ToString("0"));
        // The lane count is the same throughout, so one straight cubic is enough. Its handles sit
        // at 1/3 and 2/3 of the length along local y, and x stays 0.
        if (startLaneDirections.TotalLanes == middleLaneDirections.TotalLanes &&
            middleLaneDirections.TotalLanes == endLaneDirections.TotalLanes)
        {
            controlPoints[1].y = sectionLength * 1f / 3f;
            controlPoints[2].y = sectionLength * 2f / 3f;
            controlPoints[3].y = sectionLength;

            GenerateRoadPiece(sectionName, controlPoints, startLaneDirections);
        }
        else
        {
            // Each lane-count change uses a LaneChangeLength piece at the start and/or end. The
            // middle piece gets the rest. For example, 100 with LaneChangeLength 20 and both
            // changes gives 20 + 60 + 20.
            float middleSectionLength = sectionLength;
            if (startLaneDirections.TotalLanes != middleLaneDirections.TotalLanes)
            {
                controlPoints[1].y = m_ServerConfig.LaneChangeLength * 1f / 3f;
                controlPoints[2].y = m_ServerConfig.LaneChangeLength * 2f / 3f;
                controlPoints[3].y = m_ServerConfig.LaneChangeLength;

                sectionName = string.Format(STRAIGHT_SECTION_GAMEOBJECT_NAME_FORMAT,
                    startLaneDirections.NumDownLanes, startLaneDirections.NumUpLanes, m_ServerConfig.LaneChangeLength.ToString("0"));
                GenerateRoadPiece(sectionName, controlPoints, startLaneDirections, middleLaneDirections);

                middleSectionLength -= m_ServerConfig.LaneChangeLength;
            }
            if (middleLaneDirections.TotalLanes != endLaneDirections.TotalLanes)
            {
                middleSectionLength -= m_ServerConfig.LaneChangeLength;
            }

            // A negative middle length is only logged. The pieces are still generated with that
            // value.
            if (middleSectionLength < 0)
            {
                Debug.LogError("Straight section is too short to accomodate lane change!");
            }
            controlPoints[1].y = middleSectionLength * 1f / 3f;
            controlPoints[2].y = middleSectionLength * 2f / 3f;
            controlPoints[3].y = middleSectionLength;

            sectionName = string.Format(STRAIGHT_SECTION_GAMEOBJECT_NAME_FORMAT,
                middleLaneDirections.NumDownLanes, middleLaneDirections.NumUpLanes, middleSectionLength.ToString("0"));
            GenerateRoadPiece(sectionName, controlPoints, middleLaneDirections);

            if (middleLaneDirections.TotalLanes != endLaneDirections.TotalLanes)
            {
                controlPoints[1].y = m_ServerConfig.LaneChangeLength * 1f / 3f;
                controlPoints[2].y = m_ServerConfig.LaneChangeLength * 2f / 3f;
                controlPoints[3].y = m_ServerConfig.LaneChangeLength;

                sectionName = string.Format(STRAIGHT_SECTION_GAMEOBJECT_NAME_FORMAT,
                    endLaneDirections.NumDownLanes, endLaneDirections.NumUpLanes, m_ServerConfig.LaneChangeLength.ToString("0"));
                // The piece spans middle to end lanes and is named after the end lane counts.
                GenerateRoadPiece(sectionName, controlPoints, middleLaneDirections, endLaneDirections);
            }
        }
    }

    /// <summary>
    /// Generates a new curved-looking road section.
    /// </summary>
    /// <param name="config">The configuration for this curve.</param>
    /// <param name="sectionLength">The length of the new section.</param>
    /// <param name="laneDirections">The lane directions at the start and end of this section.</param>
    /// <returns>New section's real length.</returns>
    public float GenerateCurveSection(sRoadCurveConfig config, float sectionLength, RoadPiece.sLaneDirections laneDirections)
    {
        float sectionStartingTotalRoadLength = m_TotalRoadLength;

        // Calculate the final point
        Vector3 finalPointAngle = Vector3.up;
        finalPointAngle = (Vector3)PhysicsHelpers.RotateBy(finalPointAngle, m_Random.Range(-config.FinalPointMaxAngle, config.FinalPointMaxAngle));
        // For example, sectionLength 200 with CurveLengthMultiplier 0.8 puts the end 160 units
        // from the start, in a direction rotated at most FinalPointMaxAngle from up.
        float finalPointDistance = sectionLength * config.CurveLengthMultiplier;
        Vector3 finalPoint = m_LastPoint + (finalPointAngle * finalPointDistance);

        // Calculate the perpendicular/side angle, used to offset control points from the straight path
        Vector3 sideAngle = new Vector3(finalPointAngle.y, -finalPointAngle.x);

        // Calculate max random aspect. The max radius of the curve is be limited by the distance between the first and last points
        float maxAspect = finalPointDistance * config.MaxAspect;

        // The "main points" are calculated as control point relative movement on the Y and X axes.
        // Start with an approximation of the control points, which is promptly populated into mainPoints.
        Vector3 controlPoint = Vector3.zero;
        List<Vector3> mainPoints = new List<Vector3>();
        // mainPoints always has the start and finalPoint, plus zero or more interior points. The
        // segment loop needs at least these two.
        mainPoints.Add(m_LastPoint);    // the first point is fixed - it's where the road left off previously

        // In the following steps, remember that
        // --> the Y axis is the "fast" axis,
        // --> the X axis is the "slow" axis
        //
        // This is evident due to the way the rep and rand values are calculated.
        controlPoint.y += config.ControlPointDistanceY.Max;

        // This is used to determine how much room we have left to work with to relocate control points
        float totalXRandDistance = config.ControlPointDistanceX.Max - config.ControlPointDistanceX.Min;
	    
        // Repeat until the last control point
	    while (controlPoint.y < finalPointDistance - config.ControlPointDistanceY.Max)
	    {
            // rand indicates where in the XRand range we are, with respect to the left-hand side
            float rand = m_Random.Range(-1f, 1f);   // just a placeholder

            // Calculating rand depends on the values of the configuration.
            // When the configuration dictates that there's some room to randomize the control point:
            if (totalXRandDistance != 0f)
            {
                // Start calculating the "local" range of rand by calculating the distance from the previous control point (center of the road),
                // to the next "max" range point (to the edge of the road). We can determine if the point is close to the edge of the road
                // by testing the "max" range of the x axis on the control point.
                //  > This distance is chosen as the starting value for the range on the positive side of the X axis. Due to negative
                //      symmetry, this would also be the first value on the negative side.
                //      Clamped at the negative x, obviously.
                float localXStart = Mathf.Max(-(maxAspect / 2), controlPoint.x - config.ControlPointDistanceX.Max) - controlPoint.x + config.ControlPointDistanceX.Min;

                // Calculate the target ending range: this is the road's max extent on the positive X side.
                // Clamped at the ending x, obviously.
                float localXEnd = Mathf.Min(maxAspect / 2, controlPoint.x + config.ControlPointDistanceX.Max) - controlPoint.x - config.ControlPointDistanceX.Min;

                // Calculate the ratio of the distance on both upper and lower ends.
                float localXStartRatio = Mathf.Clamp(localXStart / totalXRandDistance, -1f, 0f);
                float localXEndRatio = Mathf.Clamp01(localXEnd / totalXRandDistance);

                // We now know the random range arround the last control point that gives us an appropriate shape,
                // rand now takes values that are locally centerd around rand. We have symmetry again, since the edges will give us the same
                // amount of physical travel distance.
                rand = m_Random.Range(localXStartRatio, localXEndRatio);
            }

            // when we calculate where the point will be moved (i.e. rand), as we place the control point on the X-axis,
            // knowing the bounding values of where the curve can go.
            // We find out which direction rand takes by calculating its sign. We push the point from config.ControlPointDistanceX.Min in that (calculated)
            // direction. Later on, that will be scaled with sideAngle, which determines how "wobbly" the road will look globally.
            controlPoint.x += (rand * totalXRandDistance) + (config.ControlPointDistanceX.Min * Mathf.Sign(rand));

            // Add the new point.
            // controlPoint is in relative coordinates, so the rest of the algorithm remains in agnostic to the Y and X directions.
            // In fact, the road is not, the road is in line with these agnostic numbers, because y would translate to Abs longitude,
            // and x would translate to Abs latitude.
            mainPoints.Add(m_LastPoint + (controlPoint.y * finalPointAngle) + (controlPoint.x * sideAngle));

            // Take the next y step.
            controlPoint.y += m_Random.Range(config.ControlPointDistanceY.Min, config.ControlPointDistanceY.Max);
        }

        mainPoints.Add(finalPoint);

        // Parse main points into control points while jittering
        List<Vector3> controlPoints = new List<Vector3>();

        for (int i = 0; i < mainPoints.Count; i++)
        {
            Vector3 jitterAngle = Vector3.up;
            float jitterDistance = config.ControlPointLength * 2;

            // Interior points get in and out handles along the chord between their neighbours,
            // randomly rotated. Both handles share one direction, so neighbouring segments meet
            // without a kink. The first and last points use world up at twice ControlPointLength.
            if (i > 0 && i < mainPoints.Count - 1)
            {
                jitterAngle = Vector3.Normalize(mainPoints[i + 1] - mainPoints[i - 1]);
                jitterAngle = (Vector3)PhysicsHelpers.RotateBy(jitterAngle, m_Random.Range(-config.ControlPointMaxAngle, config.ControlPointMaxAngle));

                jitterDistance = config.ControlPointLength;
            }

            // The first point gets no incoming handle and the last gets no outgoing one. The list
            // therefore holds 3·(n−1)+1 entries, which the segment loop below relies on.
            if (i > 0)
            {
                controlPoints.Add(mainPoints[i] - jitterAngle * jitterDistance);
            }

            controlPoints.Add(mainPoints[i]);

            if (i < mainPoints.Count - 1)
            {
                controlPoints.Add(mainPoints[i] + jitterAngle * jitterDistance);
            }
        }

        // Generate meshes and colliders from bezier points
        string sectionName = string.Format(CURVED_SECTION_GAMEOBJECT_NAME_FORMAT, new object[]{
            config.ID, laneDirections.NumDownLanes, laneDirections.NumUpLanes, sectionLength.ToString("0") });
        Vector2[] pathControlPoints = new Vector2[4];

        pathControlPoints[0] = Vector2.zero;

        // controlPoints is laid out as P0, out0, in1, P1, out1, in2, P2, …, so each step of 3 from
        // index 1 reads one cubic segment's out handle, in handle and end point. The segment's
        // start is the previous end, which m_LastPoint already holds.
        for (int i = 1; i < controlPoints.Count; i += 3)
        {
            // m_LastPoint is advanced by GenerateRoadPiece after each segment, so subtracting it
            // here makes every segment relative to its own start, and pathControlPoints[0] stays
            // zero.
            pathControlPoints[1] = controlPoints[i] - m_LastPoint;
            pathControlPoints[2] = controlPoints[i + 1] - m_LastPoint;
            pathControlPoints[3] = controlPoints[i + 2] - m_LastPoint;

            GenerateRoadPiece(sectionName, pathControlPoints, laneDirections);
        }

        // The Bezier path is longer than sectionLength, so the real length is measured from how
        // much m_TotalRoadLength grew. The spawner uses it to shift the start distances of later
        // sections.
        float actualSectionLength = m_TotalRoadLength - sectionStartingTotalRoadLength;
        return actualSectionLength;
    }

    /// <summary>
    /// Update the road piece generator.
    /// </summary>
    /// <param name="playerDistance">The distance traveled by the player.</param>
    public void UpdateRoadPieceGenerator(float playerDistance)
    {
        for (int i = 0; i < m_RoadPieces.Count; i++)
        {
            // A piece is removed only once its end is more than BACK_BUFFER_DISTANCE behind the
            // player. --i keeps the loop from skipping the element that moves into slot i.
            if (m_RoadPieces[i].StartDistance + m_RoadPieces[i].Path.Length < playerDistance - BACK_BUFFER_DISTANCE)
            {
                m_RoadPieces[i].ReleasePooledObjects();

                Destroy(m_RoadPieces[i].gameObject);
                m_RoadPieces.RemoveAt(i);
                --i;
            }
        }

        if (m_MainCamera != null && m_CameraCollider != null)
        {
            // The collider covers the orthographic viewport scaled by the margin. For example,
            // orthographicSize 10 and aspect 16/9 give about 42.7 × 24.
            m_CameraCollider.size = new Vector2(
                m_MainCamera.orthographicSize * 2 * m_MainCamera.aspect * ROAD_TEXTURE_VISIBILITY_VIEWPORT_MARGIN,
                m_MainCamera.orthographicSize * 2 * ROAD_TEXTURE_VISIBILITY_VIEWPORT_MARGIN);
        }

        int cameraLayer = (1 << LayerMask.NameToLayer("Camera"));
        for (int i = 0; i < m_RoadPieces.Count; i++)
        {
            // Only pieces whose bounds overlap the camera-layer collider keep meshes. All others
            // release their road texture each update.
            if (Physics2D.OverlapArea(m_RoadPieces[i].Bounds.min, m_RoadPieces[i].Bounds.max, cameraLayer) != null)
            {
                m_RoadPieces[i].SetMeshesAndColliders();
            }
            else
            {
                m_RoadPieces[i].ReleaseRoadTexture();
            }
        }
    }

    //
    // ISeed implementaion
    //
    /// <summary>
    /// Instances a new randomizer from the root parent and sets up the object with it.
    /// </summary>
    /// <param name="random">The parent randomizer.</param>
    public void SeedRandom(TelraTia.SeededRandom.Random random)
    {
        // Derives this component's own randomizer from the parent, so the road draws from its own
        // sequence.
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

    //
    // Protected members
    //
    /// <summary>
    /// Helper method to populate the common RoadPiece.Config struct fields and spawn and instance the RoadPiece.
    /// </summary>
    /// <param name="name">The name of the generated GameObject.</param>
    /// <param name="controlPoints">The section's bezier control points (RELATIVE).</param>
    /// <param name="laneDirections">The lane directions for this section.</param>
    /// <param name="endLaneDirections">[OPTIONAL] In case of the standard road section lane change, marks the point in which we do the lane change lenght bump.</param>
    protected void GenerateRoadPiece(string name, Vector2[] controlPoints, RoadPiece.sLaneDirections laneDirections,
        RoadPiece.sLaneDirections? endLaneDirections = null)
    {
        RoadPiece.sConfig config = new RoadPiece.sConfig();

        config.Path = OptimizedBezierPath.GetPath(controlPoints);
        config.LaneDirections = laneDirections;
        if (endLaneDirections.HasValue)
        {
            config.EndLaneDirections = endLaneDirections.Value;
        }
        config.LaneWidth = m_ServerConfig.LaneWidth;
        config.LaneChangeLength = m_ServerConfig.LaneChangeLength;

        // The walls sit half an edge texture width from the road edge.
        config.WallDistance = m_EdgeTextureSize.x / 2;

        config.RoadObjectPool = m_RoadObjectPool;

        config.EdgeMaterial = m_EdgeMaterial;
        config.EdgeTextureSize = m_EdgeTextureSize;
        config.DottedLineMaterial = m_DottedLineMaterial;
        config.DottedLineTextureSize = m_DottedLineTextureSize;
        config.SolidLineMaterial = m_SolidLineMaterial;
        config.SolidLineTextureSize = m_SolidLineTextureSize;

        RoadPiece pieceInstance = new GameObject(name).AddComponent<RoadPiece>();
        pieceInstance.transform.parent = this.transform;
        pieceInstance.transform.localPosition = m_LastPoint;

        // Read before this piece is added, so it is the predecessor rather than the new piece
        // itself.
        RoadPiece lastRoadPiece = m_RoadPieces.Count > 0 ? m_RoadPieces[m_RoadPieces.Count - 1] : null;
        pieceInstance.Initialize(config, lastRoadPiece);

        m_RoadPieces.Add(pieceInstance);

        // Index 3 is the path end relative to the piece start, so m_LastPoint becomes the world
        // start of the next piece. Callers depend on this to chain pieces.
        m_LastPoint += (Vector3)controlPoints[3];

        if (endLaneDirections.HasValue)
        {
            // When a lane change adds or removes exactly one lane, the road's centre moves by half
            // a lane width. Shifting m_LastPoint keeps the next piece aligned with the existing
            // lanes. For example, with LaneWidth 4 a gained down lane moves the next start 2 units
            // toward -x.
            if (Mathf.Abs(endLaneDirections.Value.TotalLanes - laneDirections.TotalLanes) == 1)
            {
                int lanesDown = endLaneDirections.Value.NumDownLanes - laneDirections.NumDownLanes;
                int lanesUp = endLaneDirections.Value.NumUpLanes - laneDirections.NumUpLanes;
                if (lanesDown > 0 || lanesUp < 0)
                {
                    m_LastPoint.x -= (m_ServerConfig.LaneWidth / 2);
                }
                else
                {
                    m_LastPoint.x += (m_ServerConfig.LaneWidth / 2);
                }
            }
        }

        // Added after Initialize so that TotalRoadLength covers only finished pieces.
        m_TotalRoadLength += config.Path.Length;
    }
}
