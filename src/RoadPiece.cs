/*
 * Builds one segment of road from a centre path and links it to the previous segment. Initialize
 * does all the geometry up front: lane paths, lane-line and edge mesh data, wall point arrays,
 * curved lane-change lanes where the lane count changes on a side, and world bounds. It also
 * continues StartDistance and the per-line texture distances from the previous piece, so markings
 * run on across the joint. SetMeshesAndColliders later turns that stored data into pooled skinned
 * meshes, regular meshes and wall colliders, and it returns early once they exist. The release
 * methods hand the pooled objects back while keeping the data, so the objects can be built again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TelraTia.BBDrift.Common;

public class RoadPiece : MonoBehaviour
{
	/// <summary>
	/// IsUpLane is true for lanes at index NumDownLanes or higher, and for the right-hand
	/// lane-change lane.
	/// </summary>
	public struct sLane
	{
		public bool IsUpLane;
		public PathPoints Path;

		public sLane(bool isUpLane, PathPoints path)
		{
			IsUpLane = isUpLane;
			Path = path;
		}
	}

	public struct sLaneDirections
	{
		public int NumDownLanes;
		public int NumUpLanes;

		public sLaneDirections(int numDownLanes, int numUplanes)
		{
			NumDownLanes = numDownLanes;
			NumUpLanes = numUplanes;
		}

		public int TotalLanes { get { return NumDownLanes + NumUpLanes; } }
	}

	/// <summary>
	/// One slot per tracked line, holding the texture distance it has reached. Initialize and
	/// AddLaneChange pick slots by arithmetic on these values, so their order must stay as it is.
	/// </summary>
	public enum eUVDistanceTrackingType
	{
		LANE_DOWN_2 = 0,
		LANE_DOWN_1,
		LANE_DOWN_0,
		CENTER_LANE,
		LANE_UP_0,
		LANE_UP_1,
		LANE_UP_2,
		LEFT_EDGE,
		RIGHT_EDGE
	}

	public struct sConfig
	{
		public PathPoints Path;
		public sLaneDirections LaneDirections;
		public sLaneDirections EndLaneDirections;
		public float LaneWidth;
		public float LaneChangeLength;
		public float WallDistance;
		public RoadObjectPool RoadObjectPool;
		public Material EdgeMaterial;
		public Vector2 EdgeTextureSize;
		public Material DottedLineMaterial;
		public Vector2 DottedLineTextureSize;
		public Material SolidLineMaterial;
		public Vector2 SolidLineTextureSize;
	}

	protected const string LEFT_EDGE_NAME = "LeftEdge";
	protected const string RIGHT_EDGE_NAME = "RightEdge";

	/// <summary>
	/// Every line and edge mesh is placed at this local position, so they sit at a different depth
	/// from the skinned road meshes at zero.
	/// </summary>
	protected readonly Vector3 MESH_LOCAL_POSITION = new Vector3(0, 0, -0.1f);

	protected List<GameObject> m_Meshes = new List<GameObject>();
	protected List<Collider2D> m_Colliders = new List<Collider2D>();
	/// <summary>
	/// The texture distance reached at this piece's end for each line. The next piece's AddMeshData
	/// starts from these values, so dashes stay in phase across the joint.
	/// </summary>
	protected Dictionary<eUVDistanceTrackingType, float> m_UVDistances = new Dictionary<eUVDistanceTrackingType, float>();
	protected List<sLane> m_Lanes = new List<sLane>();
	protected EdgeCollider2D m_DistanceCollider = null;
	protected RoadPiece m_NextPiece = null;
	protected RoadPiece m_PreviousPiece = null;
	protected float m_StartDistance = 0.0f;
	protected RoadObjectPool m_Pool;
	protected SkinnedMeshRenderer m_RoadSkinnedMesh;
	protected SkinnedMeshRenderer m_LeftLaneChangeMesh;
	protected SkinnedMeshRenderer m_RightLaneChangeMesh;
	protected PathPoints m_Path;
	protected PathPoints m_LeftLaneChangePath;
	protected PathPoints m_RightLaneChangePath;
	protected float m_RoadWidth;
	protected float m_LaneWidth;
	protected Bounds m_Bounds;

	/// <summary>
	/// Geometry is computed in Initialize and turned into objects only in SetMeshesAndColliders. It
	/// is kept here so the objects can be recreated after release.
	/// </summary>
	private List<MeshFactory.sMeshData> m_MeshDatas = new List<MeshFactory.sMeshData>();
	private List<Vector2[]> m_WallDatas = new List<Vector2[]>();

	//Properties
	public PathPoints Path { get { return m_Path; } }
	public EdgeCollider2D DistanceCollider { get { return m_DistanceCollider; } }
	public RoadPiece NextPiece { get { return m_NextPiece; } set { m_NextPiece = value; } }
	public RoadPiece PreviousPiece { get { return m_PreviousPiece; } }
	public List<sLane> Lanes { get { return m_Lanes; } }
	public Dictionary<eUVDistanceTrackingType, float> UVDistances { get { return m_UVDistances; } }
	public float StartDistance { get { return m_StartDistance; } }
	public Bounds Bounds { get { return m_Bounds; } }

	//Initialisation Methods
	public void Initialize(sConfig config, RoadPiece previousPiece)
	{
		m_Path = config.Path;
		m_Path.Parent = transform;
		m_RoadWidth = (float)config.LaneDirections.TotalLanes * config.LaneWidth;
		m_Pool = config.RoadObjectPool;
		m_LaneWidth = config.LaneWidth;

		m_DistanceCollider = m_Pool.GetEdgeCollider2D();
		// AddEdgeCollider also adds this collider to m_Colliders, so it counts toward the check in
		// SetMeshesAndColliders and is released by ReleasePooledObjects.
		AddEdgeCollider(m_DistanceCollider, m_Path.LocalPoints.ToArray(), "DistanceCollider");
		m_DistanceCollider.gameObject.layer = LayerMask.NameToLayer("Distance");

		// This is the offset of lane 0's centre from the path. For 3 lanes of width 3 it is
		// -(2)/2*3 = -3, which puts the lane centres at -3, 0 and 3.
		float startCenterOffset = -((float)(config.LaneDirections.TotalLanes - 1)) / 2.0f * config.LaneWidth;

		int laneDeltaStart = 0;
		int laneDeltaEnd = 0;

		// When EndLaneDirections has no lanes, both deltas stay 0 and no lane change is built.
		if (config.EndLaneDirections.TotalLanes > 0)
		{
			// laneDeltaStart is the change in down lanes and drives the left side; laneDeltaEnd is
			// the change in up lanes and drives the right side. A negative value means a lane is
			// dropped on that side.
			laneDeltaStart = config.EndLaneDirections.NumDownLanes - config.LaneDirections.NumDownLanes;
			laneDeltaEnd = config.EndLaneDirections.NumUpLanes - config.LaneDirections.NumUpLanes;
		}

		//Initialise lane lines
		eUVDistanceTrackingType currUVDistanceType = eUVDistanceTrackingType.LANE_DOWN_2 + (3 - (config.LaneDirections.NumDownLanes - 1));
		int firstLaneIndex = 0;

		// A dropped left lane is built by AddLaneChange instead. The loop therefore skips lane 0
		// and also skips that lane's divider slot.
		if (laneDeltaStart < 0)
		{
			++firstLaneIndex;
			++currUVDistanceType;
		}

		int lastLaneIndex = config.LaneDirections.TotalLanes;

		// Likewise, a dropped right lane is left to AddLaneChange, so the loop stops one lane
		// early.
		if (laneDeltaEnd < 0)
		{
			--lastLaneIndex;
		}

		for (int i = firstLaneIndex; i < lastLaneIndex; ++i)
		{
			float currOffset = startCenterOffset + ((float)i) * config.LaneWidth;

			m_Lanes.Add(new sLane(i >= config.LaneDirections.NumDownLanes, config.Path.GetOffsetPath(currOffset)));

			// Each divider lies between lane i and lane i+1, so none follows the last lane built.
			if (i < lastLaneIndex - 1)
			{
				//Add lane lines
				Material mat = config.DottedLineMaterial;
				Vector2 textureSize = config.DottedLineTextureSize;
				bool isCenterLane = false;

				// The boundary after the last down lane is the centre line. It is drawn solid only
				// when a solid material is set.
				if (i == config.LaneDirections.NumDownLanes - 1 && config.SolidLineMaterial != null)
				{
					mat = config.SolidLineMaterial;
					textureSize = config.SolidLineTextureSize;
					isCenterLane = true;
				}

				if (mat != null)
				{
					// The divider sits half a lane to the right of lane i's centre.
					float laneOffset = currOffset + config.LaneWidth / 2.0f;
					AddMeshData(isCenterLane ? "CenterLine" : "LaneDivider", laneOffset, mat, textureSize, currUVDistanceType, previousPiece, m_Path);
				}

				// The slot advances even when no material is set, so the slots stay matched to
				// divider positions.
				currUVDistanceType += 1;
			}
		}

		float halfWidth = m_RoadWidth / 2.0f;

		//Initialise lane change lines and meshes
		if (config.EndLaneDirections.TotalLanes > 0)
		{
			if (laneDeltaStart != 0)
			{
				// This receives the full half-width, measured before any dropped lane is
				// subtracted.
				AddLaneChange(config, halfWidth, previousPiece, laneDeltaStart, true);
			}

			if (laneDeltaEnd != 0)
			{
				AddLaneChange(config, halfWidth, previousPiece, laneDeltaEnd, false);
			}
		}

		//tris
		if (config.EdgeMaterial != null)
		{
			// The edge strip is centred half a texture width outside the road, so its inner side
			// meets the edge. With halfWidth 4.5 and texture width 1 the offset is -5, and the
			// strip spans -5.5 to -4.5.
			float edgeOffset = -(halfWidth + config.EdgeTextureSize.x / 2.0f);
			PathPoints edgePath = m_Path;

			// When a left lane-change curve exists, the edge follows that curve instead. The curve
			// runs along the outer lane's centre, so the offset is only half a lane.
			if (m_LeftLaneChangePath != null)
			{
				edgePath = m_LeftLaneChangePath;
				edgeOffset = -(config.LaneWidth / 2.0f) - config.EdgeTextureSize.x / 2.0f;
			}

			// Only the left edge sets flipU, which mirrors its texture relative to the right edge.
			AddMeshData(LEFT_EDGE_NAME, edgeOffset, config.EdgeMaterial, config.EdgeTextureSize, eUVDistanceTrackingType.LEFT_EDGE, previousPiece, edgePath, true);

			edgeOffset = halfWidth + config.EdgeTextureSize.x / 2.0f;
			edgePath = m_Path;

			if (m_RightLaneChangePath != null)
			{
				edgePath = m_RightLaneChangePath;
				edgeOffset = config.LaneWidth / 2.0f + config.EdgeTextureSize.x / 2.0f;
			}

			AddMeshData(RIGHT_EDGE_NAME, edgeOffset, config.EdgeMaterial, config.EdgeTextureSize, eUVDistanceTrackingType.RIGHT_EDGE, previousPiece, edgePath);
		}

		//Walls
		if (config.WallDistance >= 0.0f)
		{
			float wallOffset = -halfWidth - config.WallDistance;
			PathPoints wallPath = m_Path;

			if (m_LeftLaneChangePath != null)
			{
				wallPath = m_LeftLaneChangePath;
				wallOffset = -(config.LaneWidth / 2.0f) - config.WallDistance;
			}

			// Only the points are stored here; SetWallDatas creates the colliders from them.
			m_WallDatas.Add(wallPath.GetLocalOffsetPath(wallOffset).LocalPoints.ToArray());

			wallOffset = halfWidth + config.WallDistance;
			wallPath = m_Path;

			if (m_RightLaneChangePath != null)
			{
				wallPath = m_RightLaneChangePath;
				wallOffset = config.LaneWidth / 2.0f + config.WallDistance;
			}

			m_WallDatas.Add(wallPath.GetLocalOffsetPath(wallOffset).LocalPoints.ToArray());
		}

		//Recalculate road center
		float roadCenterOffset = 0.0f;

		// A dropped lane is covered by its lane-change mesh, so the main surface narrows by one
		// lane and shifts half a lane toward the lanes that remain. For 3 lanes of width 3
		// dropping the left one, the width goes from 9 to 6 and the centre moves to +1.5, so the
		// surface spans -1.5 to 4.5.
		if (laneDeltaStart < 0)
		{
			m_RoadWidth -= m_LaneWidth;
			roadCenterOffset += m_LaneWidth / 2.0f * 1.0f;
		}

		if (laneDeltaEnd < 0)
		{
			m_RoadWidth -= m_LaneWidth;
			roadCenterOffset -= m_LaneWidth / 2.0f * 1.0f;
		}

		if (roadCenterOffset != 0.0f)
		{
			// This runs after the lanes, edges and walls are built, because those used the
			// unshifted path.
			m_Path = m_Path.GetLocalOffsetPath(roadCenterOffset);
		}

		//Set Bounds
		Vector2 min = Vector2.one * float.MaxValue;
		Vector2 max = Vector2.one * float.MinValue;
		bool setLeftRoadBounds = false;

		// The bounds use the outermost geometry on each side: the edge mesh if there is one, else
		// the lane-change path, else the road itself. The road case covers both sides at once, and
		// setLeftRoadBounds keeps it from being added twice.
		int edgeMeshDataIndex = m_MeshDatas.FindIndex(x => x.Name.CompareTo(LEFT_EDGE_NAME) == 0);

		if (edgeMeshDataIndex != -1)
		{
			SetBounds(ref min, ref max, m_MeshDatas[edgeMeshDataIndex].Vertices, true);
		}
		else if (m_LeftLaneChangePath != null)
		{
			SetBounds(ref min, ref max, m_LeftLaneChangePath, m_LaneWidth, true, false);
		}
		else
		{
			SetBounds(ref min, ref max, m_Path, m_RoadWidth, true, true);
			setLeftRoadBounds = true;
		}

		edgeMeshDataIndex = m_MeshDatas.FindIndex(x => x.Name.CompareTo(RIGHT_EDGE_NAME) == 0);

		if (edgeMeshDataIndex != -1)
		{
			SetBounds(ref min, ref max, m_MeshDatas[edgeMeshDataIndex].Vertices, false);
		}
		else if (m_RightLaneChangePath != null)
		{
			SetBounds(ref min, ref max, m_RightLaneChangePath, m_LaneWidth, false, true);
		}
		else if (!setLeftRoadBounds)
		{
			SetBounds(ref min, ref max, m_Path, m_RoadWidth, true, true);
		}

		m_Bounds.SetMinMax(min, max);

		if (previousPiece != null)
		{
			// StartDistance adds up path lengths along the chain. A previous piece starting at 100
			// with length 40 gives 140.
			m_StartDistance = previousPiece.StartDistance + previousPiece.Path.Length;

			previousPiece.NextPiece = this;
			m_PreviousPiece = previousPiece;
		}
	}

	public void SetMeshesAndColliders()
	{
		// Returns when every object the stored data calls for already exists. The wall test needs
		// more than one collider because the distance collider is already in m_Colliders.
		if (m_RoadSkinnedMesh != null && (m_LeftLaneChangeMesh != null || m_LeftLaneChangePath == null) && (m_RightLaneChangeMesh != null || m_RightLaneChangePath == null) &&
			(m_MeshDatas.Count == 0 || m_Meshes.Count > 0) && (m_WallDatas.Count == 0 || m_Colliders.Count > 1))
		{
			return;
		}

		// Only the centre is converted to local space; the size is used as measured in world
		// space.
		Bounds localBounds = new Bounds(transform.InverseTransformPoint(m_Bounds.center), m_Bounds.size);

		if (m_RoadSkinnedMesh == null)
		{
			m_RoadSkinnedMesh = SetBones(m_Path, m_RoadWidth, localBounds);
		}

		if (m_LeftLaneChangeMesh == null && m_LeftLaneChangePath != null)
		{
			m_LeftLaneChangeMesh = SetBones(m_LeftLaneChangePath, m_LaneWidth, localBounds);
		}

		if (m_RightLaneChangeMesh == null && m_RightLaneChangePath != null)
		{
			m_RightLaneChangeMesh = SetBones(m_RightLaneChangePath, m_LaneWidth, localBounds);
		}

		SetMeshDatas();
		SetWallDatas();
	}

	//Static Resource Methods
	public void ReleaseRoadTexture()
	{
		if (m_RoadSkinnedMesh != null)
		{
			// Each reference is nulled after release, so SetMeshesAndColliders will create it
			// again.
			m_Pool.ReleaseSkinnedMesh(m_RoadSkinnedMesh.gameObject);
			m_RoadSkinnedMesh = null;
		}

		if (m_LeftLaneChangeMesh != null)
		{
			m_Pool.ReleaseSkinnedMesh(m_LeftLaneChangeMesh.gameObject);
			m_LeftLaneChangeMesh = null;
		}

		if (m_RightLaneChangeMesh != null)
		{
			m_Pool.ReleaseSkinnedMesh(m_RightLaneChangeMesh.gameObject);
			m_RightLaneChangeMesh = null;
		}
	}

	/// <summary>
	/// The mesh and wall data are kept, so SetMeshesAndColliders can rebuild from them. The
	/// distance collider is in m_Colliders and is released here too.
	/// </summary>
	public void ReleasePooledObjects()
	{
		for (int i = 0; i < m_Meshes.Count; ++i)
		{
			m_Pool.ReleaseRegularMesh(m_Meshes[i]);
		}

		m_Meshes.Clear();

		for (int i = 0; i < m_Colliders.Count; ++i)
		{
			m_Pool.ReleaseCollider2D(m_Colliders[i]);
		}

		m_Colliders.Clear();

		//Also release road texture
		ReleaseRoadTexture();
	}

	//Private Methods
	protected void AddMeshData(string name, float offset, Material mat, Vector2 textureSize, eUVDistanceTrackingType uvDistanceType, RoadPiece previousPiece, PathPoints path, bool flipU = false)
	{
		MeshFactory.sMeshData meshData = new MeshFactory.sMeshData();
		meshData.Name = name;
		meshData.Material = mat;

		// The strip is textureSize.x wide and centred on offset.
		float firstOffset = offset - textureSize.x / 2.0f;
		float lastOffset = offset + textureSize.x / 2.0f;

		meshData.Vertices = MeshFactory.GetMeshVertices(path, firstOffset, lastOffset, false);
		// The vertex count divided by the number of path points gives the vertices per point,
		// which GetTriangles uses.
		meshData.Triangles = MeshFactory.GetTriangles(path.LocalPoints.Count, meshData.Vertices.Length / path.LocalPoints.Count);

		PathPoints offsetPath = path.GetOffsetPath(offset);

		float startUVDistance = 0.0f;

		if (previousPiece != null && previousPiece.UVDistances.ContainsKey(uvDistanceType))
		{
			startUVDistance = previousPiece.UVDistances[uvDistanceType];
		}

		// Stores the distance reached at the end; for example 37.5 plus a length of 20 gives 57.5.
		// A second call with the same slot in this piece overwrites the value.
		m_UVDistances[uvDistanceType] = startUVDistance + offsetPath.Length;

		meshData.UVs = MeshFactory.GetMeshUVs(offsetPath, textureSize.y, startUVDistance, flipU, false, false);

		m_MeshDatas.Add(meshData);
	}

	protected void AddEdgeCollider(EdgeCollider2D collider, Vector2[] points, string name)
	{
		collider.transform.parent = transform;
		collider.transform.localPosition = Vector3.zero;
		collider.points = points;
		collider.name = name;
		collider.gameObject.SetActive(true);

		m_Colliders.Add(collider);
	}

	protected void AddLaneChange(sConfig config, float roadHalfWidth, RoadPiece previousPiece, int laneDelta, bool isLeft)
	{
		// Four control points give an S-curve running from (0,0) to one lane across at
		// LaneChangeLength, with both middle points at half the length.
		Vector2[] controlPoints = new Vector2[4];
		controlPoints[2].y = config.LaneChangeLength / 2.0f;
		controlPoints[1].y = config.LaneChangeLength / 2.0f;
		controlPoints[3].y = config.LaneChangeLength;
		// The clone is taken before the x values are set, so it stays a straight line for the
		// divider.
		Vector2[] pathControlPoints = (Vector2[])controlPoints.Clone();

		float offsetSign = isLeft ? -1.0f : 1.0f;
		// The shift is offsetSign times the sign of laneDelta. Dropping a left lane gives -1 * -1
		// = +1, which curves the lane inward; gaining one curves it outward.
		controlPoints[2].x = offsetSign * config.LaneWidth * Mathf.Sign((float)laneDelta);
		controlPoints[3].x = offsetSign * config.LaneWidth * Mathf.Sign((float)laneDelta);

		// Offsetting by the half-width minus half a lane starts the curve at the outermost lane's
		// centre on that side.
		PathPoints path = OptimizedBezierPath.GetPath(controlPoints, 30).GetLocalOffsetPath(offsetSign * (roadHalfWidth - config.LaneWidth / 2.0f));
		path.Parent = transform;

		if (isLeft)
		{
			m_LeftLaneChangePath = path;
			// The left lane goes first and the right lane last, keeping m_Lanes ordered from left
			// to right.
			m_Lanes.Insert(0, new sLane(false, path));
		}
		else
		{
			m_RightLaneChangePath = path;
			m_Lanes.Add(new sLane(true, path));
		}

		//Create lane lines
		if (config.DottedLineMaterial)
		{
			// The divider starts at the road edge and, when a lane is dropped, moves one lane
			// inward. With halfWidth 4.5 and lane width 3, dropping left gives -4.5 + 3 = -1.5.
			float laneOffset = offsetSign * roadHalfWidth;
			float controlPointOffsetY = 0f;

			if (laneDelta < 0)
			{
				laneOffset -= offsetSign * config.LaneWidth;
			}
			else
			{
				controlPointOffsetY = config.LaneChangeLength / 2.0f;
			}

			for (int i = 0; i < pathControlPoints.Length; ++i)
			{
				// The line covers half the change length. With L = 15, a drop gives y values 0,
				// 2.5, 5 and 7.5, and a gain shifts them to 7.5 through 15.
				pathControlPoints[i].y = config.LaneChangeLength * (0f + (float)i / 6.0f) + controlPointOffsetY;
			}


			var linePath = OptimizedBezierPath.GetPath(pathControlPoints, 30);

			var curveIndex = 0;
			if (isLeft)
			{
				// curveIndex is the outermost lane index on that side, taken from the larger of
				// the start and end counts.
				curveIndex = Mathf.Max(config.LaneDirections.NumDownLanes, config.EndLaneDirections.NumDownLanes) - 1;
			}
			else
			{
				curveIndex = Mathf.Max(config.LaneDirections.NumUpLanes, config.EndLaneDirections.NumUpLanes) - 1;
			}

			// The slot is CENTER_LANE moved curveIndex steps toward this side. For the left side
			// with 2 down lanes it is LANE_DOWN_0, which matches the slot the main loop gives that
			// divider.
			var currUVDistanceType = eUVDistanceTrackingType.CENTER_LANE + (int)offsetSign * curveIndex;

			AddMeshData("LaneDivider", laneOffset, config.DottedLineMaterial, config.DottedLineTextureSize, currUVDistanceType, previousPiece, linePath);
		}
	}

	protected SkinnedMeshRenderer SetBones(PathPoints path, float width, Bounds bounds)
	{
		//Set road texture
		SkinnedMeshRenderer skinnedMesh = m_Pool.GetSkinnedMesh().GetComponent<SkinnedMeshRenderer>();
		skinnedMesh.transform.parent = this.transform;
		skinnedMesh.transform.localPosition = Vector3.zero;

		Transform[] bones = skinnedMesh.bones;

		List<Vector3> worldPoints = path.WorldPoints;
		List<Vector3> worldDirs = path.WorldDirections;

		// Stops at whichever is shorter, the bones or the path points; any extra bones keep their
		// previous transforms.
		for (int j = 0; j < bones.Length && j < worldPoints.Count; ++j)
		{
			bones[j].position = worldPoints[j];
			bones[j].up = worldDirs[j];
			// Scaling x by the width stretches the skinned road across that width.
			bones[j].localScale = new Vector3(width, 1.0f, 1.0f);
		}

		skinnedMesh.localBounds = bounds;

		return skinnedMesh;
	}

	protected void SetMeshDatas()
	{
		for (int i = 0; i < m_MeshDatas.Count; ++i)
		{
			GameObject mesh = m_Pool.GetRegularMesh();
			mesh.name = m_MeshDatas[i].Name;
			m_Meshes.Add(mesh);
			mesh.transform.parent = transform;
			mesh.transform.localPosition = MESH_LOCAL_POSITION;
			MeshFilter meshFilter = mesh.GetComponent<MeshFilter>();
			MeshFactory.ApplyMesh(meshFilter, m_MeshDatas[i]);
			mesh.GetComponent<MeshRenderer>().sharedMaterial = m_MeshDatas[i].Material;
		}
	}

	protected void SetWallDatas()
	{
		for (int i = 0; i < m_WallDatas.Count; ++i)
		{
			AddEdgeCollider(m_Pool.GetEdgeCollider2D(), m_WallDatas[i], "Wall");
		}
	}

	protected void SetBounds(ref Vector2 min, ref Vector2 max, Vector3[] vertices, bool leftSide)
	{
		// The vertices are taken alternately: even indices for the left side, odd for the right.
		// Each is converted from local to world space.
		int start = leftSide ? 0 : 1;

		for (int i = 0; i < vertices.Length; ++i)
		{
			if (i % 2 == start)
			{
				SetBounds(ref min, ref max, transform.TransformPoint(vertices[i]));
			}
		}
	}

	protected void SetBounds(ref Vector2 min, ref Vector2 max, PathPoints path, float width, bool leftSide, bool rightSide)
	{
		List<Vector3> points = path.WorldPoints;
		List<Vector3> dirs = path.WorldDirections;

		float halfWidth = width / 2f;

		for (int i = 0; i < points.Count; ++i)
		{
			// This is the direction rotated a quarter turn clockwise; a direction of (0,1) gives a
			// right vector of (1,0).
			Vector3 right = new Vector3(dirs[i].y, -dirs[i].x);

			if (leftSide)
			{
				SetBounds(ref min, ref max, points[i] - right * halfWidth);
			}

			if (rightSide)
			{
				SetBounds(ref min, ref max, points[i] + right * halfWidth);
			}
		}
	}

	protected void SetBounds(ref Vector2 min, ref Vector2 max, Vector3 vertex)
	{
		// Only x and y widen the bounds; z is ignored.
		if (vertex.x < min.x)
		{
			min.x = vertex.x;
		}

		if (vertex.x > max.x)
		{
			max.x = vertex.x;
		}

		if (vertex.y < min.y)
		{
			min.y = vertex.y;
		}

		if (vertex.y > max.y)
		{
			max.y = vertex.y;
		}
	}
}
