/*
 * Loads road-generation tuning values (lane width, lane-change length, a list of per-curve
 * settings, a straight-section length range and three chance values) from a JSON source named
 * "RoadConfig". LoadFromJsonFile copies the file's values into a Hashtable and passes it to
 * ParseConfig. ParseConfig overwrites a field only when its key is present, so absent keys keep
 * the field initializers below. Other code reads the results through read-only properties.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TelraTia.BBDrift.Common;
using TelraTia.JsonUtilities;

public class RoadConfig : ABTestableConfiguration
{
	const string DATA_SERVER_ROAD_CONFIG_FILENAME = "RoadConfig";

	/// <summary>
	/// Keys must match the JSON keys exactly, because Hashtable lookups here use the default
	/// case-sensitive string comparison.
	/// </summary>
	const string LANE_WIDTH_KEY = "LaneWidth";
	const string LANE_CHANGE_LENGTH_KEY = "LaneChangeLength";
	const string ROAD_CURVINESS_KEY = "RoadCurviness";
	/// <summary>
	/// Keys from here through MAX_NUM_LANES_KEY are looked up inside each element of the
	/// ROAD_CURVINESS_KEY array, not at the top level of the file.
	/// </summary>
	const string CURVE_ID_KEY = "ID";
	const string FINAL_POINT_MAX_ANGLE_KEY = "FinalPointMaxAngle";
	const string CURVE_LENGTH_MULTIPLIER_KEY = "CurveLengthMultiplier";
	const string MAX_ASPECT_KEY = "MaxAspect";
	const string MIN_CONTROL_POINT_DISTANCE_X_KEY = "MinControlPointDistanceX";
	const string MAX_CONTROL_POINT_DISTANCE_X_KEY = "MaxControlPointDistanceX";
	const string MIN_CONTROL_POINT_DISTANCE_Y_KEY = "MinControlPointDistanceY";
	const string MAX_CONTROL_POINT_DISTANCE_Y_KEY = "MaxControlPointDistanceY";
    const string CONTROL_POINT_LENGTH_KEY = "ControlPointLength";
	const string CONTROL_POINT_MAX_ANGLE_KEY = "ControlPointMaxAngle";
	const string SECTION_LENGTH_MIN_KEY = "SectionLengthMin";
	const string SECTION_LENGTH_MAX_KEY = "SectionLengthMax";
	const string MAX_NUM_LANES_KEY = "MaxNumLanes";
    
	/// <summary>
	/// Top-level keys for the straight-section range and the lane-gain and direction chances.
	/// </summary>
	const string STRAIGHT_SECTION_MIN_LENGTH_KEY = "StraightSectionMinLength";
	const string STRAIGHT_SECTION_MAX_LENGTH_KEY = "StraightSectionMaxLength";
	const string SINGLE_LANE_GAIN_CHANCE_KEY = "SingleLaneGainChance";
	const string DOUBLE_LANE_GAIN_CHANCE_KEY = "DoubleLaneGainChance";
	const string UP_LANE_DIRECTION_CHANCE_KEY = "UpLaneDirectionChance";

	/// <summary>
	/// This field has no initializer, so it holds its default value unless the straight-section
	/// keys are present.
	/// </summary>
	protected MinMaxFloat m_StraightSectionLength;
	/// <summary>
	/// These initial values are used whenever the matching key is absent or the file is null.
	/// </summary>
	protected float m_LaneWidth = 3.0f;
	protected float m_LaneChangeLength = 15.0f;
	protected List<RoadPieceGenerator.sRoadCurveConfig> m_CurveConfigs = new List<RoadPieceGenerator.sRoadCurveConfig>();
	protected float m_SingleLaneGainChance = 0.5f;
	protected float m_DoubleLaneGainChance = 0.25f;
	protected float m_UpLaneDirectionChance = 0.75f;

	//Properties
	public override string Filename { get { return DATA_SERVER_ROAD_CONFIG_FILENAME; } }
	protected override bool CanRefresh { get { return false; } }
	public float LaneWidth { get { return m_LaneWidth; } }
	public float LaneChangeLength { get { return m_LaneChangeLength; } }
	/// <summary>
	/// Returns the stored list itself, not a copy, so callers see ParseConfig clear and refill it.
	/// </summary>
	public List<RoadPieceGenerator.sRoadCurveConfig> CurveConfigs { get { return m_CurveConfigs; } }
	public MinMaxFloat StraightSectionLength { get { return m_StraightSectionLength; } }
	public float SingleLaneGainChance { get { return m_SingleLaneGainChance; } }
	public float DoubleLaneGainChance { get { return m_DoubleLaneGainChance; } }
	public float UpLaneDirectionChance { get { return m_UpLaneDirectionChance; } }

	//Parse Methods
	protected void ParseConfig(Hashtable hash)
	{
		// Numbers must arrive boxed as double: unboxing a boxed int or float straight to double
		// throws InvalidCastException.
		if (hash.ContainsKey(LANE_WIDTH_KEY)) m_LaneWidth = (float)((double)hash[LANE_WIDTH_KEY]);
		if (hash.ContainsKey(LANE_CHANGE_LENGTH_KEY)) m_LaneChangeLength = (float)((double)hash[LANE_CHANGE_LENGTH_KEY]);
		if (hash.ContainsKey(ROAD_CURVINESS_KEY))
		{
			ArrayList curveConfigsArray = hash[ROAD_CURVINESS_KEY] as ArrayList;
			// Only a non-null, non-empty array replaces the list. A missing key, an empty array or
			// a non-array value keeps the existing entries.
			if (curveConfigsArray != null && curveConfigsArray.Count > 0)
			{
				m_CurveConfigs.Clear();
				for (int i = 0; i < curveConfigsArray.Count; ++i)
				{
					// Elements that are not Hashtables are skipped, so three array items with one
					// string among them yield two curve configs.
					Hashtable curveConfigData = curveConfigsArray[i] as Hashtable;
					if (curveConfigData != null)
					{
						// Each element starts from a fresh sRoadCurveConfig, so keys missing from
						// one element never inherit values from the previous element.
						RoadPieceGenerator.sRoadCurveConfig curveConfig = new RoadPieceGenerator.sRoadCurveConfig();
						if (curveConfigData.ContainsKey(CURVE_ID_KEY)) curveConfig.ID = (string)curveConfigData[CURVE_ID_KEY];
						if (curveConfigData.ContainsKey(FINAL_POINT_MAX_ANGLE_KEY)) curveConfig.FinalPointMaxAngle = (float)((double)curveConfigData[FINAL_POINT_MAX_ANGLE_KEY]);
						if (curveConfigData.ContainsKey(CURVE_LENGTH_MULTIPLIER_KEY)) curveConfig.CurveLengthMultiplier = (float)((double)curveConfigData[CURVE_LENGTH_MULTIPLIER_KEY]);
						if (curveConfigData.ContainsKey(MIN_CONTROL_POINT_DISTANCE_X_KEY)) curveConfig.ControlPointDistanceX.Min = (float)((double)curveConfigData[MIN_CONTROL_POINT_DISTANCE_X_KEY]);
						if (curveConfigData.ContainsKey(MAX_CONTROL_POINT_DISTANCE_X_KEY)) curveConfig.ControlPointDistanceX.Max = (float)((double)curveConfigData[MAX_CONTROL_POINT_DISTANCE_X_KEY]);
						if (curveConfigData.ContainsKey(MIN_CONTROL_POINT_DISTANCE_Y_KEY)) curveConfig.ControlPointDistanceY.Min = (float)((double)curveConfigData[MIN_CONTROL_POINT_DISTANCE_Y_KEY]);
						if (curveConfigData.ContainsKey(MAX_CONTROL_POINT_DISTANCE_Y_KEY)) curveConfig.ControlPointDistanceY.Max = (float)((double)curveConfigData[MAX_CONTROL_POINT_DISTANCE_Y_KEY]);
						if (curveConfigData.ContainsKey(CONTROL_POINT_LENGTH_KEY)) curveConfig.ControlPointLength = (float)((double)curveConfigData[CONTROL_POINT_LENGTH_KEY]);
						if (curveConfigData.ContainsKey(CONTROL_POINT_MAX_ANGLE_KEY)) curveConfig.ControlPointMaxAngle = (float)((double)curveConfigData[CONTROL_POINT_MAX_ANGLE_KEY]);
						if (curveConfigData.ContainsKey(SECTION_LENGTH_MIN_KEY)) curveConfig.SectionLengthRange.Min = (float)((double)curveConfigData[SECTION_LENGTH_MIN_KEY]);
						if (curveConfigData.ContainsKey(SECTION_LENGTH_MAX_KEY)) curveConfig.SectionLengthRange.Max = (float)((double)curveConfigData[SECTION_LENGTH_MAX_KEY]);
						// The double is truncated toward zero, so 3.9 becomes 3 lanes.
						if (curveConfigData.ContainsKey(MAX_NUM_LANES_KEY)) curveConfig.MaxNumLanes = (int)((double)curveConfigData[MAX_NUM_LANES_KEY]);
						m_CurveConfigs.Add(curveConfig);
					}
				}
			}
		}

		// Min and Max are set separately, so a file giving only one of them leaves the other at
		// its existing value.
		if (hash.ContainsKey(STRAIGHT_SECTION_MIN_LENGTH_KEY)) m_StraightSectionLength.Min = (float)((double)hash[STRAIGHT_SECTION_MIN_LENGTH_KEY]);
		if (hash.ContainsKey(STRAIGHT_SECTION_MAX_LENGTH_KEY)) m_StraightSectionLength.Max = (float)((double)hash[STRAIGHT_SECTION_MAX_LENGTH_KEY]);
		// Chance values are copied as given, with no clamping to the 0 to 1 range here.
		if (hash.ContainsKey(SINGLE_LANE_GAIN_CHANCE_KEY)) m_SingleLaneGainChance = (float)((double)hash[SINGLE_LANE_GAIN_CHANCE_KEY]);
		if (hash.ContainsKey(DOUBLE_LANE_GAIN_CHANCE_KEY)) m_DoubleLaneGainChance = (float)((double)hash[DOUBLE_LANE_GAIN_CHANCE_KEY]);
		if (hash.ContainsKey(UP_LANE_DIRECTION_CHANCE_KEY)) m_UpLaneDirectionChance = (float)((double)hash[UP_LANE_DIRECTION_CHANCE_KEY]);
	}

	//Load/Save Methods
	protected override void LoadFromJsonFile(JSONFile jsonFile)
	{
		// A null file leaves every field at its current value.
		if (jsonFile != null)
		{
			// ParseConfig reads a copy of the file's values, so it never changes jsonFile.Values.
			ParseConfig(new Hashtable(jsonFile.Values));
		}
	}
}
