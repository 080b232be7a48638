using System.Collections.Generic;
using System.Linq;
using TelraTia.BBDrift.Common;
using TelraTia.SeededRandom;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
	/// <summary>
	/// A crate object that while it is a collidable object, it also manages the creation of possible Pickups and Boost objects when the player collides with it.
	/// Selection of what Pickup/Boost to drop on destruction is decided through a weighted random selection.  
	/// </summary>
	public class Crate : GameEntityDestructible
	{
		#region CONSTANTS
		private const float NEARBY_BOOST_RANGE = 25.0f;
		#endregion

		#region VARIABLES
		//Caching
		//Dictionary of possible pickups based on upgrade/unlocked state, and their drop chances
		private Dictionary<CarUtilities.ePickup, float> m_PossiblePickups = new Dictionary<CarUtilities.ePickup, float>();
		private HardCurrencySpawnController m_HardCurrencySpawnController;
		private PickupController m_PickupController;
		private const string PICKUP_LAYER = "Pickup";
		#endregion
		#region  PROPERTIES
		protected PickupController PickupControllerService
		{
			get
			{
				if(m_PickupController == null)
				{
					// Looked up the first time it is used, then cached.
					m_PickupController = InGameServiceLocator.Instance.GetService<PickupController>();
				}
				return m_PickupController;
			}
		}
		#endregion
		#region CORE

		/// <summary>
		/// Initilize references here if less important to the gameplay
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			//Note: temp fix to deal with initial seed issues on first run after open
			if(FlowManager.IsInstanceNull)
			{		
				// Without a FlowManager, the random source is seeded from GetSeedOffset so drops
				// stay deterministic.
				m_Random = new TelraTia.SeededRandom.Random(GetSeedOffset());
			}
			
			// Needed by GetPossiblePickups and FilterHardCurrency, so Awake has to run before
			// InternalInit.
			m_HardCurrencySpawnController = InGameServiceLocator.Instance.GetService<HardCurrencySpawnController>();
		}

		/// <summary>
		/// Internal initilization of the crate.
		/// </summary>
		protected override void InternalInit()
		{
			base.InternalInit();

			//Setup List of possible pickups based on what is unlocked			
			GetPossiblePickups();

			// By this point base init has already taken a health bar and subscribed the handlers;
			// the crate is still deactivated if it can drop nothing.
			if(m_PossiblePickups.Count == 0)
			{
				// disable the object if there are no possilbe pickups
				gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Override call to Destroy on collision from a player entity
		/// </summary>
		/// <param name="velocity">Velocity of the colliding object, used to apply force onto the destructible object</param>
		public override void OnDestroyEntity(Vector2 velocity, Vector2 contactPoint)
		{
			//Call GameEntityDestructible's OnDestroyEntity()
			base.OnDestroyEntity(velocity, contactPoint);

			// The pickup is spawned after the base destroy logic has run.
			DropPickup();
		}

		#endregion

		#region PICKUP LOGIC
		/// <summary>
		/// Finds all the possible pickups, calculates a weighted percentage based on the accumlated rates, and 
		/// then grabs from the dictionary the selcted item by key.
		/// </summary>
		private void DropPickup()
		{
			if( m_PossiblePickups.Count > 0)
			{
				// Selection works on a copy, so the cached weights are left untouched.
				Dictionary<CarUtilities.ePickup, float> possiblePickups = m_PossiblePickups.ToDictionary(entry => entry.Key, entry => entry.Value);

				//Pickup created by seed offset for determinism!
				CarUtilities.ePickup pickupKey = WeightedSelection.Select<CarUtilities.ePickup>(m_Random, possiblePickups);

				// do not check against spawn rules if there is only one possible pickup, otherwise we may drop nothing.
				bool canDropAnything = ( m_PossiblePickups.Count == 1 );

				// Filters only replace the chosen key, and only when there is more than one
				// candidate.
				if ( !canDropAnything )
				{
					//filter pickup drop id's
					FilterNearbyBoosts(ref pickupKey);
					// Runs after the boost filter. Hard currency was already checked in
					// GetPossiblePickups at init and is checked again here at drop time.
					FilterHardCurrency(ref pickupKey);
				}

				// A NULL key drops nothing.
				if (pickupKey != CarUtilities.ePickup.NULL)
				{
					SpawnPickup(pickupKey);
				}
			}
		}

		/// <summary>
		/// For the targetting changer, if there is a targetting upgrade near, skip the spawn to avoid rare overspawn
		/// on a double upgrade scenario
		/// </summary>
		/// <param name="pickupKey"></param>
		private void FilterNearbyBoosts(ref CarUtilities.ePickup pickupKey)
		{
			//Note: We do this hack because we don't want more than one of the same boost in one area, so we detect boosts of the same kind near by and replace the identified boost with a pickup
			CarUtilities.ePickup targetPickupType = pickupKey;
			// An upgradable pickup turns into soft currency if one of the same type is on screen,
			// or is waiting outside the segment and is not a boost that has already been
			// collected.
			if(CarUtilities.UPGRADABLE_PICKUPS.Contains(targetPickupType) && (PickupControllerService.OnScreenPickups.Exists(x => x.PickupType == targetPickupType)
				|| PickupControllerService.NotInSegmentPickups.Exists(x => x.PickupType == targetPickupType && !(x is Boost && ((Boost)x).HasBoostBeenCollected))))
			{
				pickupKey = CarUtilities.ePickup.SOFT_CURRENCY_PICKUP;
			}
		}

		/// <summary>
		/// Another filtering type.  Don't want to spawn hard currency all the time.  Gained with experience.
		/// </summary>
		/// <param name="pickupKey"></param>
		private void FilterHardCurrency(ref CarUtilities.ePickup pickupKey)
		{
			if( ! m_ForceHardCurrencySpawn && pickupKey == CarUtilities.ePickup.HARD_CURRENCY_PICKUP )
			{
				if( ! m_HardCurrencySpawnController.ShouldSpawnHardCurrency() )
				{
					pickupKey = CarUtilities.ePickup.SOFT_CURRENCY_PICKUP;
				}
			}
		}
		#endregion

		#region HELPER FUNCTIONS
		/// <summary>
		/// Upgradable pickups count only when unlocked. Hard currency is included only when forced
		/// or when the controller allows it at init time.
		/// </summary>
		private void GetPossiblePickups()
		{
			//Setup Dictionary of possible pickups
			m_PossiblePickups.Clear();

			foreach( KeyValuePair<CarUtilities.ePickup,float> dropInfo in AttributeData.DropChances )
			{
				if(CarUtilities.UPGRADABLE_PICKUPS.Contains(dropInfo.Key))
				{
					if(Singleton<BoostDataManager>.Instance.IsPickupUnlocked(dropInfo.Key))
					{
						m_PossiblePickups.Add(dropInfo.Key, dropInfo.Value);
					}
				}
				else
				{
					//Hard Currency cache
					if( ! m_ForceHardCurrencySpawn && dropInfo.Key == CarUtilities.ePickup.HARD_CURRENCY_PICKUP )
					{
						if( ! m_HardCurrencySpawnController.ShouldSpawnHardCurrency() )
						{
							continue;
						}
					}
					
					m_PossiblePickups.Add(dropInfo.Key, dropInfo.Value);
				}
			}
		}


		#endregion
	}
}
