/*
 * Spawns a flying boss from the road object pool when triggered. It picks the shadow sprite and
 * rotor visibility from the current boss visual subtype, parents the boss under the world
 * shifter's shifted transform, and registers it with the boss game mode state when that state is
 * active. For MEGATRON_HELI the timeline start is deferred through m_DelayTimer; every other
 * subtype starts at once. StartSequence plays the base timeline and a flyby sound, then Update
 * waits for the timeline to report Paused before telling the boss its intro is done.
 */
using UnityEngine;

namespace TelraTia.BBDrift.Common
{
	public class HeliTriggerable : TimelineTriggerable
	{
		[SerializeField] private AlriLix m_HelicopterShadowSprite;
		[SerializeField] private GameObject m_RotorSprite;
		[SerializeField] private AudioClip m_HelicopterFlybySFX;
		[SerializeField] private AudioClip m_RobotFlybySFX;

		private const float FLYBY_SOUND_SFX_DELAY = 0.75f;
		private const float MEGATRON_INTRO_DELAY = 1.5f;
		
		private const string CHOPPER_SHADOW_SPRITE_KEY = "Chopper_CopterShadow";
		private const string VORTEX_SHADOW_SPRITE_KEY = "Vortex_CopterShadow";
		private const string BLASTOFF_SHADOW_SPRITE_KEY = "BlastOffShadow";
		private const string SLIPSTREAM_SHADOW_SPRITE_KEY = "SlipstreamShadow";
		private const string SOUNDWAVE_SHADOW_SPRITE_KEY = "SoundwaveShadow";

		private const string VORTEX_ENTITY_KEY = "Prefabs/GameEntities/Enemies/Bosses/Boss_AttackHeli";
		private const string CHOPPER_ENTITY_KEY = "Prefabs/GameEntities/Enemies/Bosses/Boss_Chopper";
		private const string BLASTOFF_ENTITY_KEY = "Prefabs/GameEntities/Enemies/Bosses/Boss_AttackHeli_BlastOff";
		private const string SLIPSTREAM_ENTITY_KEY = "Prefabs/GameEntities/Enemies/Bosses/Boss_AttackHeli_Slipstream";
		private const string SOUNDWAVE_ENTITY_KEY = "Prefabs/GameEntities/Enemies/Bosses/Boss_AttackHeli_Soundwave";
		private const string MEGATRON_ENTITY_KEY = "Prefabs/GameEntities/Enemies/Bosses/Boss_AttackHeli_Megatron";

		private GameScene.FlyingBossEntity m_Heli;

		private bool m_SequenceStarted = false;

		private BossDataManager.eBossSubType m_BossSubType;
		private string m_BossName = null;
		/// <summary>
		/// Update ticks this every frame, so m_OnDone fires from inside Update; Trigger restarts it
		/// with MEGATRON_INTRO_DELAY (1.5 s) only for the MEGATRON_HELI subtype.
		/// </summary>
		private BBDriftTimer m_DelayTimer = new BBDriftTimer(MEGATRON_INTRO_DELAY, true);
		/// <summary>
		/// Trigger stores its arguments here and in m_Parameters so that StartSequence can pass
		/// them to base.Trigger when it runs later from the delay timer.
		/// </summary>
		private GameEntity m_CachedGameEntity = null;
		private Object[] m_Parameters = null;

		protected void Update()
		{
			// This fires once per sequence: the flag is cleared before ActivateHeli, so a timeline
			// that stays Paused does not call OnIntroDone again.
			if(m_SequenceStarted && m_Timeline.state == UnityEngine.Playables.PlayState.Paused)
			{
				m_SequenceStarted = false;
				ActivateHeli();
			}

			m_DelayTimer.Update();
		}

		protected void OnDestroy()
		{
			// Clears the delay timer's callback so that no pending StartSequence stays attached to
			// it.
			m_DelayTimer.m_OnDone = null;
		}

		public override void Trigger(GameEntity ge, params Object[] parameters)
		{
			m_Parameters = parameters;
			m_CachedGameEntity = ge;

			var serviceLocator = InGameServiceLocator.Instance;
			// If no active boss is found, m_BossName and m_BossSubType keep their previous or
			// default values, the shadow and rotor are left as they are, and the spawn switch
			// below still runs on the old subtype.
			var bossData = Singleton<BossDataManager>.Instance.GetActiveBoss(false, true);

			if(bossData != null)
			{
				m_BossName = bossData.BossName;
				m_BossSubType = serviceLocator.GetService<GameModes.GameModeController>().CurrentBossVisual;

				// The rotor is shown first; only CHOPPER and ATTACK_HELI keep it on. Every other
				// subtype, including MEGATRON_HELI and unlisted ones, hides it, and those not
				// listed fall back to the soundwave shadow.
				m_RotorSprite.SetActive(true);

				switch(m_BossSubType)
				{
					case BossDataManager.eBossSubType.CHOPPER:
					{
						m_HelicopterShadowSprite.SwitchSprite(CHOPPER_SHADOW_SPRITE_KEY);
						break;
					}
					case BossDataManager.eBossSubType.ATTACK_HELI:
					{
						m_HelicopterShadowSprite.SwitchSprite(VORTEX_SHADOW_SPRITE_KEY);
						break;
					}
					case BossDataManager.eBossSubType.BLAST_OFF:
					{
						m_RotorSprite.SetActive(false);
						m_HelicopterShadowSprite.SwitchSprite(BLASTOFF_SHADOW_SPRITE_KEY);
						break;
					}
					case BossDataManager.eBossSubType.SLIPSTREAM:
					{
						m_RotorSprite.SetActive(false);
						m_HelicopterShadowSprite.SwitchSprite(SLIPSTREAM_SHADOW_SPRITE_KEY);
						break;
					}
					case BossDataManager.eBossSubType.SOUNDWAVE:
					{
						m_RotorSprite.SetActive(false);
						m_HelicopterShadowSprite.SwitchSprite(SOUNDWAVE_SHADOW_SPRITE_KEY);
						break;
					}
					default:
					{
						m_RotorSprite.SetActive(false);
						m_HelicopterShadowSprite.SwitchSprite(SOUNDWAVE_SHADOW_SPRITE_KEY);
						break;
					}
				}
			}

			GameObject bossRoad = null;
			RoadObjectPool objectPool = serviceLocator.GetService<RoadObjectPool>();
			bool isMegatron = false;

			// Unlisted subtypes fall back to the chopper prefab here, while the shadow switch
			// above gave them the soundwave shadow.
			switch(m_BossSubType)
			{
				case BossDataManager.eBossSubType.CHOPPER:
				{
					bossRoad = objectPool.GetGameObject(CHOPPER_ENTITY_KEY);
					break;
				}
				case BossDataManager.eBossSubType.ATTACK_HELI:
				{
					bossRoad = objectPool.GetGameObject(VORTEX_ENTITY_KEY);
					break;
				}
				case BossDataManager.eBossSubType.BLAST_OFF:
				{
					bossRoad = objectPool.GetGameObject(BLASTOFF_ENTITY_KEY);
					break;
				}
				case BossDataManager.eBossSubType.SLIPSTREAM:
				{
					bossRoad = objectPool.GetGameObject(SLIPSTREAM_ENTITY_KEY);
					break;
				}
				case BossDataManager.eBossSubType.SOUNDWAVE:
				{
					bossRoad = objectPool.GetGameObject(SOUNDWAVE_ENTITY_KEY);
					break;
				}
				case BossDataManager.eBossSubType.MEGATRON_HELI:
				{
					bossRoad = objectPool.GetGameObject(MEGATRON_ENTITY_KEY);
					isMegatron = true;
					break;
				}
				default:
				{
					bossRoad = objectPool.GetGameObject(CHOPPER_ENTITY_KEY);
					break;
				}
			}

			// The pooled object must carry a FlyingBossEntity. Setup runs in this order: seed from
			// the triggering entity's Random, reparent, set the ramp profile from the boss name,
			// then Initialize with the entity's colorizer.
			m_Heli = bossRoad.GetComponent<GameScene.FlyingBossEntity>();
			m_Heli.SeedRandom(ge.Random);
			m_Heli.transform.parent = serviceLocator.GetService<GameScene.WorldShifter>().ShiftedTransform;
			m_Heli.SetRampProfile(m_BossName);
			m_Heli.Initialize(ge.Colorizer, null);

			// The cast gives null when the current state is not a boss state; in that case the
			// boss is spawned but not registered.
			GameModes.GameModeBossState gameModeState = serviceLocator.GetService<GameModes.GameModeContext>().CurrentGameModeState as GameModes.GameModeBossState;
			
			if(gameModeState != null)
			{
				gameModeState.RegisterBoss(m_Heli);
			}

			// MEGATRON_HELI waits 1.5 s before the timeline starts. Removing before adding keeps
			// StartSequence subscribed only once, even if Trigger runs again before the timer
			// ends.
			if(isMegatron == true)
			{
				m_DelayTimer.Start(MEGATRON_INTRO_DELAY);
				m_DelayTimer.m_OnDone -= StartSequence;
				m_DelayTimer.m_OnDone += StartSequence;
			}
			else
			{
				StartSequence();
			}
		}

		/// <summary>
		/// Plays the timeline through the base class. If a boss was spawned, it also arms the
		/// Update check and plays a flyby clip with FLYBY_SOUND_SFX_DELAY (0.75): the helicopter
		/// clip for SLIPSTREAM and CHOPPER, and the robot clip for every other subtype.
		/// </summary>
		private void StartSequence()
		{
			base.Trigger(m_CachedGameEntity, m_Parameters);

			if(m_Heli != null)
			{
				m_SequenceStarted = true;

				if(m_BossSubType == BossDataManager.eBossSubType.SLIPSTREAM || m_BossSubType == BossDataManager.eBossSubType.CHOPPER)
				{
					AudioManager.Instance.PlaySFX(m_HelicopterFlybySFX, FLYBY_SOUND_SFX_DELAY);
				}
				else
				{
					AudioManager.Instance.PlaySFX(m_RobotFlybySFX, FLYBY_SOUND_SFX_DELAY);
				}
			}
		}

		private void ActivateHeli()
		{
			m_Heli.OnIntroDone();
		}
	}
}
