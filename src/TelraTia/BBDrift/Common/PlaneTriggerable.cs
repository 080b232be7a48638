/*
 * Spawns one of four seeker plane bosses from the road object pool when triggered, using the boss
 * subtype and name read once in Awake. It registers the plane with the boss game mode state when
 * that state is active and hands it this object's m_Renderer transform as its shadow. It then
 * plays the timeline through the base class and a flyby sound, and Update calls the plane's
 * OnIntroDone once the timeline reports Paused.
 */
using UnityEngine;

namespace TelraTia.BBDrift.Common
{
	public class PlaneTriggerable : TimelineTriggerable
	{
		public Transform m_Renderer;
		[SerializeField] private AudioClip m_HelicopterFlybySFX;

		private const string SEEKER_1_ENTITY_KEY = "Prefabs/GameEntities/Enemies/Bosses/Boss_PlaneSeeker_1";
		private const string SEEKER_2_ENTITY_KEY = "Prefabs/GameEntities/Enemies/Bosses/Boss_PlaneSeeker_2";
		private const string SEEKER_3_ENTITY_KEY = "Prefabs/GameEntities/Enemies/Bosses/Boss_PlaneSeeker_3";
		private const string SEEKER_4_ENTITY_KEY = "Prefabs/GameEntities/Enemies/Bosses/Boss_PlaneSeeker_4";
		private const float FLY_BY_SOUND_SFX_DELAY = 0.75f;

		/// <summary>
		/// This stays SEEKER_1 if Awake finds no active boss. The subtype is read only in Awake, so
		/// a boss change after Awake does not reach Trigger.
		/// </summary>
		private BossDataManager.eBossSubType m_BossSubType = BossDataManager.eBossSubType.SEEKER_1;
		private GameScene.PlaneEntity m_Plane;

		private bool m_SequenceStarted = false;

		private string m_BossName;

		protected void Awake()
		{
			// m_BossName stays null when no boss is active and is passed to SetRampProfile as it
			// is.
			var bossData = Singleton<BossDataManager>.Instance.GetActiveBoss(false, false);
			if (bossData != null)
			{
				m_BossName = bossData.BossName;
				m_BossSubType = bossData.BossVisualType;
			}
		}

		protected void Update()
		{
			// This fires once per trigger: the flag is cleared before ActivatePlane, so a timeline
			// that stays Paused does not repeat OnIntroDone.
			if(m_SequenceStarted && m_Timeline.state == UnityEngine.Playables.PlayState.Paused)
			{
				m_SequenceStarted = false;
				ActivatePlane();
			}
		}

		public override void Trigger(GameEntity ge, params Object[] parameters)
		{
			var serviceLocator = InGameServiceLocator.Instance;
			RoadObjectPool objectPool = serviceLocator.GetService<RoadObjectPool>();

			GameObject bossRoad = null;

			// Subtypes other than SEEKER_1 to SEEKER_4 fall back to the SEEKER_1 prefab.
			switch(m_BossSubType)
			{
				case BossDataManager.eBossSubType.SEEKER_1:
				{
					bossRoad = objectPool.GetGameObject(SEEKER_1_ENTITY_KEY);
					break;
				}
				case BossDataManager.eBossSubType.SEEKER_2:
				{
					bossRoad = objectPool.GetGameObject(SEEKER_2_ENTITY_KEY);
					break;
				}
				case BossDataManager.eBossSubType.SEEKER_3:
				{
					bossRoad = objectPool.GetGameObject(SEEKER_3_ENTITY_KEY);
					break;
				}
				case BossDataManager.eBossSubType.SEEKER_4:
				{
					bossRoad = objectPool.GetGameObject(SEEKER_4_ENTITY_KEY);
					break;
				}
				default:
				{
					bossRoad = objectPool.GetGameObject(SEEKER_1_ENTITY_KEY);
					break;
				}
			}

			m_Plane = bossRoad.GetComponent<GameScene.PlaneEntity>();

			// Here the plane is registered before it is seeded and initialized.
			GameModes.GameModeBossState gameModeState = serviceLocator.GetService<GameModes.GameModeContext>().CurrentGameModeState as GameModes.GameModeBossState;
			
			if(gameModeState != null)
			{
				gameModeState.RegisterBoss(m_Plane);
			}

			m_Plane.SeedRandom(ge.Random);
			m_Plane.transform.parent = serviceLocator.GetService<GameScene.WorldShifter>().ShiftedTransform;
			m_Plane.Shadow = m_Renderer;
			m_Plane.SetRampProfile(m_BossName);
			m_Plane.Initialize(ge.Colorizer, null);

			base.Trigger(ge, parameters);

			if(m_Plane != null)
			{
				m_SequenceStarted = true;
				AudioManager.Instance.PlaySFX(m_HelicopterFlybySFX, FLY_BY_SOUND_SFX_DELAY);
			}
		}

		private void ActivatePlane()
		{
			m_Plane.OnIntroDone();
		}
	}
}
