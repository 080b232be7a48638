/*
 * Keeps the timed boosts of one car and applies and removes their gameplay effects: score
 * multiplier, shield invulnerability, homing missiles, lasers, tri-shot and damage. Initialize
 * must run first, because it reads each boost's strength from the boost config by pickup upgrade
 * level and stores the car and character data that the effects use. AddBoost starts a boost or
 * refreshes one that is already running. UpdateBoosts, called each tick from outside, advances the
 * timers, ends the effects of finished boosts and then drops their entries. Two pieces of state
 * must stay in step: the flag set m_ActiveTypes records which effects are applied, and
 * m_ActiveBoosts holds at most one Boost per type. Entries are removed only when their flag bit is
 * clear.
 */
using System.Collections.Generic;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.GameModes;
using TelraTia.BBDrift.GameScene.Health;
using TelraTia.BBDrift.Score;
using UnityEngine;
using System;

namespace TelraTia.BBDrift.GameScene
{
	public class BoostController : MonoBehaviour
	{
		/// <summary>
		/// Every Boost.eType value, NONE included, in ascending value order. The loops below walk
		/// this array instead of the dictionary, so boosts are updated and notified in a fixed
		/// order.
		/// </summary>
		private static readonly Boost.eType[] BOOST_TYPES = (Boost.eType[])Enum.GetValues(typeof(Boost.eType));

		[Header("Visuals")]
		[SerializeField]
		private List<PlayerBoostVisual> m_BoostVisuals;

		[Header("Health")]
		[SerializeField]
		private HealthComponent m_HealthComponent;

		[Header("Firing Components")]
		[SerializeField]
		private FiringComponent m_DefaultFiringComponent;

		[SerializeField]
		private FiringComponent m_MissileFiringComponent;

		[SerializeField]
		private FiringComponent m_LeftLaserFiringComponent;

		[SerializeField]
		private FiringComponent m_RightLaserFiringComponent;

		private CarContext m_CarContext;
		private PlayerCarsDataManager.CarStats m_CarStats;
		private Character.CharacterData m_CharacterData;

		/// <summary>
		/// Flag set of applied effects; an entry in m_ActiveBoosts whose bit is cleared is dropped
		/// by the next ClearDepleated.
		/// </summary>
		private Boost.eType m_ActiveTypes = Boost.eType.NONE;
		/// <summary>
		/// One Boost per type; picking up the same type again refreshes the stored instance.
		/// </summary>
		private Dictionary<Boost.eType, Boost> m_ActiveBoosts = new Dictionary<Boost.eType, Boost>();

		// Active boost multipliers
		private float m_ScoreBoostMultiplier;
		/// <summary>
		/// Missiles per second; SetHomingEffect turns it into the cooldown 1 / rate.
		/// </summary>
		private float m_MissileRate;
		private float m_LaserDuration;
		private float m_DamageMultiplier;

		/// <summary>
		/// False until Initialize supplies a context, and false for any car whose context is not a
		/// robot.
		/// </summary>
		private bool CanFire => m_CarContext != null && m_CarContext.IsRobot;

		/// <summary>
		/// When the debug GUI is on, lists each active boost with its remaining time in rows a
		/// tenth of the screen high, starting at the screen centre. For example, the third boost is
		/// drawn at centre + 2 × height / 10.
		/// </summary>
		private void OnGUI()
		{
			if (DebugGUI.Instance.IsGUIOn)
			{
				Vector2 screenCenter = new Vector2(Screen.width / 2f, Screen.height / 2f);
				int count = 0;
				foreach (Boost.eType boostType in m_ActiveBoosts.Keys)
				{
					GUI.Label(new Rect(screenCenter.x, screenCenter.y + (count * Screen.height / 10f), Screen.width / 3f, Screen.height / 10f), string.Format("{0} : {1}s", boostType, m_ActiveBoosts[boostType].RemainingTime));
					++count;
				}
			}
		}

		public void Initialize(CarContext carContext, PlayerCarsDataManager.CarStats stats, Character.CharacterData data)
		{
			m_CarContext = carContext;
			m_CarStats = stats;
			m_CharacterData = data;

			//boostsData
			BoostConfig.sBoostConfig activeConfig = ConfigLoader.Instance.BoostConfig.ActiveConfig;
			BoostDataManager boostData = BoostDataManager.Instance;

			// The upgrade level is clamped to the last config entry: level 5 with a 3-entry list
			// reads index 2.
			int scoreRel = Mathf.Min(boostData.PickupLevel(CarUtilities.ePickup.SCORE_PICKUP), activeConfig.ScoreMultiplier.Count - 1);
			m_ScoreBoostMultiplier = activeConfig.ScoreMultiplier[scoreRel];

			int homingRel = Mathf.Min(boostData.PickupLevel(CarUtilities.ePickup.HOMING_PICKUP), activeConfig.HomingRate.Count - 1);
			m_MissileRate = activeConfig.HomingRate[homingRel];

			int laserRel = Mathf.Min(boostData.PickupLevel(CarUtilities.ePickup.LASER_PICKUP), activeConfig.LaserDuration.Count - 1);
			m_LaserDuration = activeConfig.LaserDuration[laserRel];

			int damageRel = Mathf.Min(boostData.PickupLevel(CarUtilities.ePickup.DAMAGE_PICKUP), activeConfig.DamageMultiplier.Count - 1);
			m_DamageMultiplier = activeConfig.DamageMultiplier[damageRel];
		}

		/// <summary>
		/// A null boost is ignored. For an already active type the stored instance is refreshed and
		/// the passed instance is not kept.
		/// </summary>
		public void AddBoost(Boost newBoost)
		{
			if (newBoost != null)
			{
				if (!IsActive(newBoost.BoostType))
				{
					PlayerBoostVisual boostVisual = GetBoostVisual(newBoost.BoostType);
					// m_ActiveTypes does not yet include the new type here, so the boost is handed
					// only the other active types.
					newBoost.StartBoostEffect(boostVisual, m_ActiveTypes);

					for (int i = 0; i < BOOST_TYPES.Length; ++i)
					{
						if (m_ActiveBoosts.ContainsKey(BOOST_TYPES[i]))
						{
							// Running boosts are notified before the new one is stored, so the new
							// boost never gets its own start callback.
							m_ActiveBoosts[BOOST_TYPES[i]].OnOtherBoostStarted(newBoost.BoostType);
						}
					}

					// Apply boost effect
					BeginEffect(newBoost.BoostType);
					m_ActiveBoosts[newBoost.BoostType] = newBoost;
				}
				else
				{
					m_ActiveBoosts[newBoost.BoostType].RefreshBoost();

					// Only the laser reapplies its effect on refresh; StartLaser extends an
					// already firing laser by the configured duration. Other types only have their
					// timer refreshed.
					if (newBoost.BoostType == Boost.eType.LASER)
					{
						BeginEffect(newBoost.BoostType);
					}
				}
			}
		}

		/// <summary>
		/// Removal is deferred: the flag bit is cleared through EndEffect inside the loop, then
		/// ClearDepleated drops the entries and tells the surviving boosts which types ended.
		/// </summary>
		public void UpdateBoosts()
		{
			List<Boost.eType> endedBoosts = new List<Boost.eType>();
			for (int boostTypeIndex = 0; boostTypeIndex < BOOST_TYPES.Length; ++boostTypeIndex)
			{
				if (m_ActiveBoosts.ContainsKey(BOOST_TYPES[boostTypeIndex]))
				{
					m_ActiveBoosts[BOOST_TYPES[boostTypeIndex]].UpdateBoost();

					if (m_ActiveBoosts[BOOST_TYPES[boostTypeIndex]].IsEffectDone)
					{
						endedBoosts.Add(BOOST_TYPES[boostTypeIndex]);
						EndEffect(BOOST_TYPES[boostTypeIndex]);
					}
				}
			}

			ClearDepleated(endedBoosts);
		}

		/// <summary>
		/// Effects are ended in dictionary order. Ending one effect can briefly reapply another
		/// that is still listed: ending the laser re-enables tri-shot or damage. Clearing the flag
		/// set afterwards leaves nothing active.
		/// </summary>
		public void ClearBoosts()
		{
			foreach (Boost.eType boostType in m_ActiveBoosts.Keys)
			{
				EndEffect(boostType);
				m_ActiveBoosts[boostType].ForceEndBoost();
			}

			m_ActiveBoosts.Clear();
			m_ActiveTypes = Boost.eType.NONE;
		}

		/// <summary>
		/// Force-ends HOMING, TRI_SHOT and LASER and clears their bits, but leaves their entries
		/// for the next ClearDepleated. It then resets all four firing components whether or not
		/// DAMAGE is active.
		/// </summary>
		public void ClearFiringBoosts()
		{
			foreach (Boost.eType boostType in m_ActiveBoosts.Keys)
			{
				switch (boostType)
				{
					case Boost.eType.HOMING:
					case Boost.eType.TRI_SHOT:
					case Boost.eType.LASER:
						m_ActiveBoosts[boostType].ForceEndBoost();
						EndEffect(boostType);
						break;
				}
			}

			this.ResetFiring();
		}

		/// <summary>
		/// Ends only a tri-shot boost. Its entry stays in the dictionary until ClearDepleated sees
		/// its bit cleared.
		/// </summary>
		private void ClearBulletBoosts()
		{
			foreach (Boost.eType boostType in m_ActiveBoosts.Keys)
			{
				if (boostType == Boost.eType.TRI_SHOT)
				{
					m_ActiveBoosts[boostType].ForceEndBoost();
					EndEffect(boostType);
				}
			}
		}

		public PlayerBoostVisual GetBoostVisual(PlayerBoostVisual.eBoostVisualType boostVisualType)
		{
			// Returns the first serialized visual of that kind, or null if none is assigned.
			PlayerBoostVisual boostVisual = m_BoostVisuals.Find(x => x.BoostVisualType == boostVisualType);
			return boostVisual;
		}

		/// <summary>
		/// Only MAGNET, SHIELD and SCORE have a visual; every other type yields null, which is what
		/// StartBoostEffect receives.
		/// </summary>
		public PlayerBoostVisual GetBoostVisual(Boost.eType boostType)
		{
			switch (boostType)
			{
				case Boost.eType.MAGNET:
					return GetBoostVisual(PlayerBoostVisual.eBoostVisualType.MAGNET);
				case Boost.eType.SHIELD:
					return GetBoostVisual(PlayerBoostVisual.eBoostVisualType.FULL_SHIELD);
				case Boost.eType.SCORE:
					return GetBoostVisual(PlayerBoostVisual.eBoostVisualType.SCORE);
			}

			return null;
		}

		/// <summary>
		/// True if any bit of type is set, so a combined flag value tests whether any of its types
		/// is active.
		/// </summary>
		public bool IsActive(Boost.eType type)
		{
			bool isActive = (m_ActiveTypes & type) != Boost.eType.NONE;
			return isActive;
		}

		/// <summary>
		/// DAMAGE counts as a firing boost here, so ending another firing boost while damage
		/// remains keeps the boosted firing data.
		/// </summary>
		public bool IsFiringBoostActive()
		{
			return this.IsActive(Boost.eType.HOMING) || this.IsActive(Boost.eType.TRI_SHOT)
				|| this.IsActive(Boost.eType.LASER) || this.IsActive(Boost.eType.DAMAGE);
		}

		public void Activate(Boost.eType type)
		{
			m_ActiveTypes = (m_ActiveTypes | type);
		}

		public void Deactivate(Boost.eType type)
		{
			m_ActiveTypes &= ~type;
		}


		/// <summary>
		/// The bit is set only after the Set method runs, so while an effect is being enabled,
		/// IsActive reports only the boosts that were already running.
		/// </summary>
		private void BeginEffect(Boost.eType type)
		{
			switch (type)
			{
				case Boost.eType.SCORE:
					SetScoreEffect(true);
					break;
				case Boost.eType.SHIELD:
					SetShieldEffect(true);
					break;
				case Boost.eType.HOMING:
					SetHomingEffect(true);
					break;
				case Boost.eType.LASER:
					SetLaserEffect(true);
					break;
				case Boost.eType.TRI_SHOT:
					SetTriShotEffect(true);
					break;
				case Boost.eType.DAMAGE:
					SetDamageEffect(true);
					break;
			}

			Activate(type);
		}

		/// <summary>
		/// The bit is cleared only after the Set method runs, so the type still reads as active
		/// while its effect is being disabled.
		/// </summary>
		private void EndEffect(Boost.eType type)
		{
			switch (type)
			{
				case Boost.eType.SCORE:
					SetScoreEffect(false);
					break;
				case Boost.eType.SHIELD:
					SetShieldEffect(false);
					break;
				case Boost.eType.HOMING:
					SetHomingEffect(false);
					break;
				case Boost.eType.LASER:
					SetLaserEffect(false);
					break;
				case Boost.eType.TRI_SHOT:
					SetTriShotEffect(false);
					break;
				case Boost.eType.DAMAGE:
					SetDamageEffect(false);
					break;
			}

			Deactivate(type);
		}

		/// <summary>
		/// Remove on a type with no entry does nothing. Each boost that is still active gets
		/// OnOtherBoostEnded once for every type that ended this tick.
		/// </summary>
		private void ClearDepleated(List<Boost.eType> endedBoosts)
		{
			for (int boostTypeIndex = 0; boostTypeIndex < BOOST_TYPES.Length; ++boostTypeIndex)
			{
				if (!IsActive(BOOST_TYPES[boostTypeIndex]))
				{
					m_ActiveBoosts.Remove(BOOST_TYPES[boostTypeIndex]);
				}
				else
				{
					if (m_ActiveBoosts.ContainsKey(BOOST_TYPES[boostTypeIndex]))
					{
						// Call back
						endedBoosts.ForEach(x => m_ActiveBoosts[BOOST_TYPES[boostTypeIndex]].OnOtherBoostEnded(x));
					}
				}
			}
		}

		private void SetScoreEffect(bool enable)
		{
			// Disabling restores the neutral multiplier of 1.
			InGameServiceLocator.Instance.GetService<ScoreController>().BoostMultiplier = enable ? m_ScoreBoostMultiplier : 1f;
		}

		private void SetShieldEffect(bool enable)
		{
			// ActivateSideShield is called during a chase state whether the shield is being
			// enabled or disabled.
			m_HealthComponent.Invulnerable = enable;

			GameModeContext gameModeContext = InGameServiceLocator.Instance.GetService<GameModeContext>();
			if (gameModeContext != null)
			{
				var gameModeChaseState = gameModeContext.CurrentState as GameModeChaseState;
				if (gameModeChaseState != null)
				{
					gameModeChaseState.ActivateSideShield();
				}
			}
		}

		private void SetHomingEffect(bool enable)
		{
			if (enable)
			{
				// Activate homing missiles for player and bots
				m_MissileFiringComponent.Cooldown = 1 / m_MissileRate;
				// Damage per shot = DPS × cooldown, so DPS does not depend on rate: a rate of 2
				// gives a 0.5 s cooldown, and 40 DPS gives 20 damage per shot. A rate of 0 gives
				// an infinite cooldown.
				m_MissileFiringComponent.Damage = m_CarStats.WeaponData.HommingMissileDPS * m_MissileFiringComponent.Cooldown;
				m_MissileFiringComponent.ProjectilePrefab = m_CharacterData.SpecialProjectilePrefabPath;
				m_MissileFiringComponent.CanFire = CanFire;

				// In the event that we're collecting a boost on top of an existing boost
				if (IsActive(Boost.eType.DAMAGE))
				{
					// The multiplier is truncated to an int, so 1.5 becomes 1.
					m_MissileFiringComponent.BoostFiringDamage((int)m_DamageMultiplier);
				}
			}
			else
			{
				m_MissileFiringComponent.CanFire = false;
				OnFiringEffectEnded();
			}
		}

		private void SetLaserEffect(bool enable)
		{
			if (enable)
			{
				bool leftGunEnabled = m_CharacterData.m_LeftGunEnabled;
				bool rightGunEnabled = m_CharacterData.m_RightGunEnabled;

				// Two guns share the damage: with LaserDPS 80 each laser gets 80 × 0.25 / 2 = 10,
				// and a single gun gets 20.
				int laserCount = 1;
				if (leftGunEnabled && rightGunEnabled)
				{
					laserCount = 2;
				}

				// Tri-shot also counts as a laser damage boost, so either one starts the lasers
				// with boosted damage.
				bool isDamageBoostActive = this.IsActive(Boost.eType.DAMAGE) || this.IsActive(Boost.eType.TRI_SHOT);

				if (leftGunEnabled)
				{
					this.StartLaser(m_LeftLaserFiringComponent, laserCount, m_LaserDuration, isDamageBoostActive);
				}
				if (rightGunEnabled)
				{
					this.StartLaser(m_RightLaserFiringComponent, laserCount, m_LaserDuration, isDamageBoostActive);
				}

				m_DefaultFiringComponent.StartLaserFiring();
				// Disabling the default component also stops its Unity Update calls while the
				// lasers fire.
				m_DefaultFiringComponent.enabled = false;
			}
			else
			{
				// Stop lasers
				this.EndLaser();                           

				// In the event that we're collecting a boost on top of an existing boost
                if (IsActive(Boost.eType.TRI_SHOT)) {
                    // With the laser bit cleared early, SetTriShotEffect and SetDamageEffect take
                    // their non-laser branch and reapply to the cannon.
                    Deactivate(Boost.eType.LASER);
                    SetTriShotEffect(true);
                }

                if (IsActive(Boost.eType.DAMAGE)) {
                    Deactivate(Boost.eType.LASER);
                    SetDamageEffect(true);
                }

				// We still need to check and override the can firing logic
				this.OnFiringEffectEnded();
			}
		}

		private void SetTriShotEffect(bool enable)
		{
			if (enable)
			{
				// While lasers fire, tri-shot only raises laser damage: always on the right laser,
				// and on the left laser only if the left gun is enabled.
				if (this.IsActive(Boost.eType.LASER))
				{
                    // Only enable the laser damage
                    this.m_RightLaserFiringComponent.StartBoostLaserDamage();
                    if (this.m_CharacterData.m_LeftGunEnabled)
                    {
                        this.m_LeftLaserFiringComponent.StartBoostLaserDamage();
                    }
				}
				else
				{
					m_DefaultFiringComponent.CanFire = this.CanFire;

					// Side-shot damage = arms DPS × cannon cooldown: 30 DPS with a 0.2 s cooldown
					// gives 6 per side shot.
					m_DefaultFiringComponent.SideShotDamage = m_CarStats.WeaponData.TriShotArmsDPS * m_DefaultFiringComponent.Cooldown; 
					m_DefaultFiringComponent.SetToTriShotFiring();

					if (this.IsActive(Boost.eType.LASER))
					{
						this.m_RightLaserFiringComponent.EndBoostLaserDamage();
                        if(this.m_CharacterData.m_LeftGunEnabled)
                        {
						    this.m_LeftLaserFiringComponent.EndBoostLaserDamage();
                        }
					}
				}               
			}
			else
			{
				m_DefaultFiringComponent.EndTriShotFiring();
                // The laser damage boost is removed only if no damage boost is still holding it.
                if (this.IsActive(Boost.eType.LASER) && !this.IsActive(Boost.eType.DAMAGE))
				{
					this.m_RightLaserFiringComponent.EndBoostLaserDamage();
					this.m_LeftLaserFiringComponent.EndBoostLaserDamage();
				}
				this.OnFiringEffectEnded();
			}
		}

		private void SetDamageEffect(bool enable)
		{
			if (enable)
			{
				// With lasers firing, damage boosts the lasers. Otherwise the multiplier goes to
				// both the cannon and the missiles, truncated to an int.
				if (this.IsActive(Boost.eType.LASER))
				{
					this.m_LeftLaserFiringComponent.StartBoostLaserDamage();
					this.m_RightLaserFiringComponent.StartBoostLaserDamage();
				}
				else
				{
					m_DefaultFiringComponent.CanFire = this.CanFire;
					m_DefaultFiringComponent.BoostFiringDamage((int)m_DamageMultiplier);
					m_MissileFiringComponent.BoostFiringDamage((int)m_DamageMultiplier);
				}
			}
			else
			{
				// This will cover the CANNON case
				m_DefaultFiringComponent.EndBoostFiringDamage();

				// This covers the homing missile
				m_MissileFiringComponent.EndBoostFiringDamage();

				// This covers the laser case
				m_LeftLaserFiringComponent.EndBoostLaserDamage();
				m_RightLaserFiringComponent.EndBoostLaserDamage();

				// Disabling removes the damage boost from all four components, whichever ones had
				// it.
				OnFiringEffectEnded();
			}
		}

		private void OnFiringEffectEnded()
		{
			// Firing is reset only when no firing boost bit remains set.
			if (!this.IsFiringBoostActive())
			{
				this.ResetFiring();
			}
		}

		private void ResetFiring()
		{
			m_DefaultFiringComponent.ResetFiringData();
			m_MissileFiringComponent.ResetFiringData();
			m_LeftLaserFiringComponent.ResetFiringData();
			m_RightLaserFiringComponent.ResetFiringData();

			// reset revert to defaults
			m_DefaultFiringComponent.CanFire = this.CanFire;
			// After a reset only the cannon may fire, and only for a robot car; missiles and
			// lasers wait for a boost to enable them.
			m_MissileFiringComponent.CanFire = false;
			m_LeftLaserFiringComponent.CanFire = false;
			m_RightLaserFiringComponent.CanFire = false;
		}

		private void StartLaser(FiringComponent laser, int laserCount, float duration, bool damageBoost = false)
		{
			// A laser that is already firing is not restarted; its lifetime is extended instead.
			if (!laser.LaserActive)
			{
				m_DefaultFiringComponent.CanFire = false;
				laser.CanFire = true;
				laser.Damage = (m_CarStats.WeaponData.LaserDPS * 0.25f) / laserCount;
				laser.MaxLifetime = duration;
				// EndLaser runs when the laser finishes and restores cannon firing.
				laser.OnLaserDone += this.EndLaser;
				laser.ForceFire();

				if (damageBoost)
				{
					laser.StartBoostLaserDamage();
				}
			}
			else
			{
				laser.ExtendLaser(duration);
			}
		}

		/// <summary>
		/// Restores the cannon and blocks both lasers, but leaves the LASER bit set; the boost's
		/// own timer ends it through EndEffect.
		/// </summary>
		private void EndLaser()
		{
			m_DefaultFiringComponent.CanFire = CanFire;
			m_LeftLaserFiringComponent.CanFire = false;
			m_RightLaserFiringComponent.CanFire = false;
		}
	}
}
