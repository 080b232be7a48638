/*
 * Holds the plane's weapon speed, weapon damage and health values as lists, plus three target
 * ratio floats. Each field starts as its default. When a JSON file is loaded, LoadFromJsonFile
 * puts the file's values in a Hashtable, and ParseConfig replaces every field by key, passing the
 * matching default with each read. Lists go through ParseList, which converts each entry to float,
 * and the ratios are read as single values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TelraTia.BBDrift.Common;
using TelraTia.JsonUtilities;

namespace TelraTia.BBDrift.Enemy
{
	public class PlaneConfig : GameplayABTestableConfiguration
	{
		internal static class Defaults
		{
			/// <summary>
			/// Each default list has ten entries, so that is the list length when the file leaves a
			/// key out.
			/// </summary>
			public static readonly List<float> BULLET_DAMAGE = new List<float>{15, 15, 15, 20, 20, 20, 25, 25, 25, 25};
			public static readonly List<float> BULLET_SPEED = new List<float>{15, 15, 15, 20, 20, 20, 25, 25, 25, 25};
			public static readonly List<float> MISSILE_DAMAGE = new List<float>{15, 15, 15, 20, 20, 20, 25, 25, 25, 25};
			public static readonly List<float> MISSILE_SPEED = new List<float>{15, 15, 15, 20, 20, 20, 25, 25, 25, 25};
			public static readonly List<float> LASER_DAMAGE = new List<float>{15, 15, 15, 20, 20, 20, 25, 25, 25, 25};
			public static readonly List<float> BOMB_DROP_DAMAGE = new List<float>{15, 15, 15, 20, 20, 20, 25, 25, 25, 25};
			public static readonly List<float> HEALTH = new List<float>{300, 300, 300, 300, 300, 300, 300, 300, 300, 300};

			public const float TARGET_RATIO_ROBOT_MODE = 0.7f;
			public const float TARGET_RATIO_PLANE_MODE = 0.3f;
			public const float TARGET_RATIO_BOMBER_MODE = 0f;
		}

		internal static class SerializationKeys
		{
			public const string FILENAME = "PlaneConfig";

			public const string BULLET_DAMAGE = "BulletDamage";
			public const string BULLET_SPEED = "BulletSpeeds";
			public const string LASER_DAMAGE = "LaserDamage";
			public const string MISSILE_DAMAGE = "MissileDamage";
			public const string MISSILE_SPEED = "MissileSpeeds";
			public const string BOMB_DROP_DAMAGE = "BombDropDamage";
			public const string HEALTH = "Health";

			public const string TARGET_RATIO_ROBOT_MODE = "TargetRatioRobotMode";
			public const string TARGET_RATIO_PLANE_MODE = "TargetRatioPlaneMode";
			public const string TARGET_RATIO_BOMBER_MODE = "TargetRatioBomberMode";
		}

		/// <summary>
		/// These initialisers assign the same list instances held in Defaults, so changing one of
		/// these lists before a load also changes the default. After a load, ParseList has put new
		/// lists in these fields.
		/// </summary>
		public List<float> BulletSpeeds = Defaults.BULLET_SPEED;
		public List<float> BulletDamage = Defaults.BULLET_DAMAGE;
		public List<float> MissileSpeeds = Defaults.MISSILE_SPEED;
		public List<float> MissileDamage = Defaults.MISSILE_DAMAGE;
		public List<float> LaserDamage = Defaults.LASER_DAMAGE;
		public List<float> BombDropDamage = Defaults.BOMB_DROP_DAMAGE;
		public List<float> Health = Defaults.HEALTH;

		/// <summary>
		/// The defaults 0.7, 0.3 and 0 add up to 1.
		/// </summary>
		public float TargetRatioRobotMode = Defaults.TARGET_RATIO_ROBOT_MODE;
		public float TargetRatioPlaneMode = Defaults.TARGET_RATIO_PLANE_MODE;
		public float TargetRatioBomberMode = Defaults.TARGET_RATIO_BOMBER_MODE;

		public override string Filename
		{
			get { return SerializationKeys.FILENAME; }
		}

		protected override void LoadFromJsonFile(JSONFile jsonFile)
		{
			// A null file keeps every field at its current value, whether that is the default or a
			// value loaded earlier.
			if (jsonFile != null)
			{
				ParseConfig(new Hashtable(jsonFile.Values));
			}
		}

		private void ParseConfig(Hashtable hash)
		{
			BulletSpeeds = ParseList<float>(hash, SerializationKeys.BULLET_SPEED, Defaults.BULLET_SPEED);
			BulletDamage = ParseList<float>(hash, SerializationKeys.BULLET_DAMAGE, Defaults.BULLET_DAMAGE);
			MissileSpeeds = ParseList<float>(hash, SerializationKeys.MISSILE_SPEED, Defaults.MISSILE_SPEED);
			
			MissileDamage = ParseList<float>(hash, SerializationKeys.MISSILE_DAMAGE, Defaults.MISSILE_DAMAGE);
			LaserDamage = ParseList<float>(hash, SerializationKeys.LASER_DAMAGE, Defaults.LASER_DAMAGE);
			BombDropDamage = ParseList<float>(hash, SerializationKeys.BOMB_DROP_DAMAGE, Defaults.BOMB_DROP_DAMAGE);

			Health = ParseList<float>(hash, SerializationKeys.HEALTH, Defaults.HEALTH);

			// Unlike the lists, the ratios are read directly as floats.
			TargetRatioRobotMode = hash.GetValue<float>(SerializationKeys.TARGET_RATIO_ROBOT_MODE, Defaults.TARGET_RATIO_ROBOT_MODE);
			TargetRatioPlaneMode = hash.GetValue<float>(SerializationKeys.TARGET_RATIO_PLANE_MODE, Defaults.TARGET_RATIO_PLANE_MODE);
			TargetRatioBomberMode = hash.GetValue<float>(SerializationKeys.TARGET_RATIO_BOMBER_MODE, Defaults.TARGET_RATIO_BOMBER_MODE);
			
		}


		/// <summary>
		/// Returns a new list on every call, so the result never shares an instance with
		/// defaultList.
		/// </summary>
		private List<T> ParseList<T>(Hashtable hash, string listKey, List<T> defaultList)
		{
			List<T> parsedList = new List<T>();
			// The default is wrapped in an ArrayList so that the loop below handles file data and
			// defaults the same way.
			ArrayList arrayList = hash.GetValue<ArrayList>(listKey, new ArrayList(defaultList));
			for (int i = 0; i < arrayList.Count; i++)
			{
				// Each element is converted from its string form, so a JSON integer 20 and the
				// string "20" both become 20f, and an empty array gives an empty list.
				parsedList.Add((T)Convert.ChangeType(arrayList[i].ToString(), typeof(T)));
			}

			return parsedList;
		}
	}
}
