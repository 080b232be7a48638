/*
 * Holds tuning values for obstacle spawning, with built-in defaults and read-only properties. When
 * LoadFromJsonFile receives a non-null file, its values are copied into a Hashtable, and
 * ParseConfig replaces each field whose key appears, leaving the rest at their current values.
 * Filename supplies the configuration name to the base class.
 */
using System.Collections;
using UnityEngine;
using TelraTia.JsonUtilities;

namespace TelraTia.BBDrift.Common
{
	public class ObstacleSpawnerConfig : GameplayABTestableConfiguration
	{
    private const string DATA_SERVER_ROAD_CONFIG_FILENAME = "ObstacleSpawnerConfig";

    private const string BASE_JUMP_KEY = "BaseJumpChance";
    private const string JUMP_CHANCE_GROWTH_KEY = "JumpChanceGrowth";
    
    private const string BASE_CONE_CHANCE_KEY = "BaseConeChance";
    private const string CONE_CHANCE_GROWTH_KEY = "ConeChanceGrowth";

    private const string DISTANCE_BETWEEN_RANDOM_KEY = "DistanceBetweenRandomTries";
    private const string OBSTACLE_LIST_RESHUFFLE_AT_KEY = "ObstacleListReshuffleAtPercentage";
    private const string BASE_OBSTACLE_CHANCE_KEY = "BaseObstacleChancePerMeters";
    private const string OBSTACLE_CHANCE_INCREASE_KEY = "ObstacleChanceIncreasePerMeters";

    /// <summary>
    /// Defaults are fractions kept when a key is absent: 0.05 and 0.05 for the jump values, and
    /// 0.10 and 0.01 for the cone values.
    /// </summary>
    private float m_BaseJumpChance = 5.0f / 100f;
    private float m_JumpChanceGrowth = 5.0f / 100f;
    
    private float m_BaseConeChance = 10.0f / 100f;
    private float m_ConeChanceGrowth = 1.0f / 100f;

    /// <summary>
    /// Defaults of 1, 0.5, 0.01 and 0.001, kept unless ParseConfig finds their keys.
    /// </summary>
    private float m_DistanceBetweenRandomTries = 1f;
    private float m_ObstacleListReshuffleAtPercentage = 50.0f / 100f;
    private float m_BaseObstacleChancePerMeters = 1.0f / 100f;
    private float m_ObstacleChanceIncreasePerMeters = 0.1f / 100f;

    /// <summary>
    /// Overwrites only fields whose keys are present, so a hash holding just BaseJumpChance = 0.2
    /// changes that field and keeps every other value. Each present value must be a boxed double:
    /// unboxing any other type, such as a boxed long, throws InvalidCastException, and fields set
    /// before that key stay changed.
    /// </summary>
    protected void ParseConfig(Hashtable hash)
    {

      if (hash.ContainsKey(BASE_JUMP_KEY))
      {
        m_BaseJumpChance = (float)((double)hash[BASE_JUMP_KEY]);
      }

      if (hash.ContainsKey(JUMP_CHANCE_GROWTH_KEY))
      {
        m_JumpChanceGrowth = (float)((double)hash[JUMP_CHANCE_GROWTH_KEY]);
      }

      if (hash.ContainsKey(BASE_CONE_CHANCE_KEY))
      {
        m_BaseConeChance = (float)((double)hash[BASE_CONE_CHANCE_KEY]);
      }

      if (hash.ContainsKey(CONE_CHANCE_GROWTH_KEY))
      {
        m_ConeChanceGrowth = (float)((double)hash[CONE_CHANCE_GROWTH_KEY]);
      }

      if (hash.ContainsKey(DISTANCE_BETWEEN_RANDOM_KEY))
      {
        m_DistanceBetweenRandomTries = (float)((double)hash[DISTANCE_BETWEEN_RANDOM_KEY]);
      }

		  if (hash.ContainsKey(OBSTACLE_LIST_RESHUFFLE_AT_KEY))
      {
        m_ObstacleListReshuffleAtPercentage = (float)((double)hash[OBSTACLE_LIST_RESHUFFLE_AT_KEY]);
      }

      if (hash.ContainsKey(BASE_OBSTACLE_CHANCE_KEY))
      {
        m_BaseObstacleChancePerMeters = (float)((double)hash[BASE_OBSTACLE_CHANCE_KEY]);
      }

      if (hash.ContainsKey(OBSTACLE_CHANCE_INCREASE_KEY))
      {
        m_ObstacleChanceIncreasePerMeters = (float)((double)hash[OBSTACLE_CHANCE_INCREASE_KEY]);
      }
		}

		/// <summary>
		/// Constant name given to the base class, the same for every instance.
		/// </summary>
		public override string Filename
		{
			get
			{
				return DATA_SERVER_ROAD_CONFIG_FILENAME;
			}
		}

    /// <summary>
    /// Read-only accessors; the values change only through ParseConfig.
    /// </summary>
    public float BaseJumpChance
    {
      get
      {
        return m_BaseJumpChance;
      }
    }

		public float JumpChanceGrowth
    {
      get
      {
        return m_JumpChanceGrowth;
      }
    }

    public float BaseConeChance
    {
      get
      {
        return m_BaseConeChance;
      }
    }

    public float ConeChanceGrowth
    {
      get
      {
        return m_ConeChanceGrowth;
      }
    }
    public float DistanceBetweenRandomTries
    {
      get
      {
        return m_DistanceBetweenRandomTries;
      }
    }

    public float ObstacleListReshuffleAtPercentage
    {
      get
      {
        return m_ObstacleListReshuffleAtPercentage;
      }
    }

    public float BaseObstacleChancePerMeters
    {
      get
      {
        return m_BaseObstacleChancePerMeters;
      }
    }

    public float ObstacleChanceIncreasePerMeters
    {
      get
      {
        return m_ObstacleChanceIncreasePerMeters;
      }
    }

    protected override void LoadFromJsonFile(JSONFile jsonFile)
    {
			// A null file leaves every value as it was; otherwise the file's values are copied
			// into a new Hashtable for parsing.
			if (jsonFile != null)
			{
				ParseConfig(new Hashtable(jsonFile.Values));
			}
    }
    
	}
}
