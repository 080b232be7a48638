/*
 * Gives road objects collision behaviour: it relays Unity trigger and collision callbacks to local
 * delegates and to CollisionMediator, and reacts when a car enters the trigger. A hit in
 * DoTriggerEnter calls OnDestroyEntity, which swaps visuals, plays particles and sounds, sends a
 * mission event, passes the hit on to sub-entities and starts an optional slide. Each physics
 * tick, OnPhysicsUpdate first checks whether the player passed the object for an avoid or
 * near-miss score, then moves a sliding object. The m_HasTriggered flag is shared by these paths,
 * and once it is set no further avoid or near-miss score is given. InternalInit resets that state
 * so a pooled object can be used again.
 */
using TelraTia.BBDrift;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.ExecutionOrder;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.GameEvents;
using TelraTia.BBDrift.Score;
using System.Collections.Generic;
using UnityEngine;


namespace TelraTia.BBDrift.Common
{
	public class GameEntityCollidable : GameEntity, ICollisionHandler, BBDrift.ExecutionOrder.IPhysicsUpdate
	{
		/// <summary>
		/// Lower bound for how much of the hit speed a slide keeps, and also the fallback replay
		/// clamp passed when playing reaction sounds.
		/// </summary>
		protected const float MIN_VELOCITY_TRANSFER = 0.1f;
		protected const float NO_VELOCITY_THRESHOLD = 0.27778f; //kmPerHour 1, mps  0.27778
		protected const float PARTICLE_VELOCITY_MAGNITUDE = 0.75f;

		/// <summary>
		/// How the object moves after being hit: NONE stays in place, SLIDE moves away from the
		/// contact point and turns to face away from it, SLIDE_KEEP_ROTATION moves the same way
		/// without turning.
		/// </summary>
		public enum eReactionType
		{
			NONE = 0,
			SLIDE,
			SLIDE_KEEP_ROTATION
		}

		/// <summary>
		/// Extra listeners called before each event is forwarded to CollisionMediator; a null
		/// delegate is skipped.
		/// </summary>
		public System.Action<GameEntityCollidable, Collider2D> OnTriggerEnter;
		public System.Action<GameEntityCollidable, Collider2D> OnTriggerExit;
		public System.Action<GameEntityCollidable, Collider2D> OnTriggerStay;
		public System.Action<GameEntityCollidable, Collision2D> OnCollisionEnter;
		public System.Action<GameEntityCollidable, Collision2D> OnCollisionExit;
		public System.Action<GameEntityCollidable, Collision2D> OnCollisionStay;

		[Header("Visuals")]
		[SerializeField]
		protected GameObject m_PreCollisionVisuals;
		[SerializeField]
		protected GameObject m_PostCollisionVisuals;
		[SerializeField]
		protected Collider2D m_Collider;
		/// <summary>
		/// Child collidables that are reset, initialised and destroyed along with this one.
		/// </summary>
		[SerializeField]
		protected GameEntityCollidable[] m_SubEntities;
		[Header("Reaction Data")]
		[SerializeField]
		protected eReactionType m_ReactionType;
		[SerializeField]
		protected float m_Radius;
		[SerializeField]
		protected float m_VelocityMultiplier = 1f;
		[SerializeField]
		protected float m_RotationMultiplier = 1f;
		/// <summary>
		/// Fraction of slide speed kept per second; UpdateSlideReaction raises it to the power of
		/// the frame time.
		/// </summary>
		[SerializeField]
		protected float m_SlideFriction;
		[SerializeField]
		protected float m_ParticleDistanceEmissionsMultiplier = 1f;
		[SerializeField]
		protected bool m_VelocityAffectsParticlesSpeed;
		[Header("SFX")]
		[SerializeField]
		protected AudioClip[] m_ReactionSFXs;
		[SerializeField]
		protected bool m_PlaySFXSequentially;
		[SerializeField]
		protected bool m_RepeatSFXSequence;
		[SerializeField]
		protected bool m_PlayAllSFXSimultaneous;
		/// <summary>
		/// Values of zero or below leave the clamp at MIN_VELOCITY_TRANSFER.
		/// </summary>
		[SerializeField]
		protected float m_SFXReplayClampOverride = -1f; //-1f overrides nothing

		protected AlriLix[] m_PostCollisionSprites;
		protected AlriLix[] m_PreCollisionSprites;

		/// <summary>
		/// Set by a hit, an avoid score or a finished near miss, and cleared in InternalInit. It
		/// stops any more avoid or near-miss checks and lets the slide update run.
		/// </summary>
		protected bool m_HasTriggered;
		protected Vector2 m_Velocity;
		protected float m_RotationSpeed;
		protected Vector3 m_StartingLocalPosition;

		/// <summary>
		/// Armed while the object is still ahead of the player and within NearMissRadius; the score
		/// is given later, once the player has passed it.
		/// </summary>
		protected bool m_TriggeredNearMiss;

		protected PhysicsUpdateController m_PhysicsUpdater;
		/// <summary>
		/// Looked up from InGameServiceLocator on first use and cached; it stays null while no
		/// locator exists.
		/// </summary>
		protected PhysicsUpdateController PhysicsUpdater
		{
			get
			{
				if (m_PhysicsUpdater == null &&
					!InGameServiceLocator.IsInstanceNull)
				{
					m_PhysicsUpdater = InGameServiceLocator.Instance.GetService<PhysicsUpdateController>();
				}
				return m_PhysicsUpdater;
			}
		}

		protected bool m_PhysicsRegistered;

		protected float Radius
		{
			get
			{
				// Uses only the x scale, so non-uniform scaling is ignored.
				return m_Radius * transform.lossyScale.x;
			}
		}

		protected virtual string NearMissMissionKey
		{
			get
			{
				return "MissionAdrenalineJunkie";
			}
		}

		/// <summary>
		/// The checks run every tick, but the slide update runs only after a hit. With NONE the
		/// method just returns.
		/// </summary>
		public virtual void OnPhysicsUpdate()
		{
			if (!m_IsInitialized)
			{
				return;
			}

			CheckAvoid();
			CheckNearMiss();
			if (m_HasTriggered)
			{
				switch (m_ReactionType)
				{
					case eReactionType.NONE:
						return;
					case eReactionType.SLIDE:
					case eReactionType.SLIDE_KEEP_ROTATION:
						UpdateSlideReaction();
						break;
				}
			}
		}

		protected override void Awake()
		{
			base.Awake();
			// Start positions are stored once here, and InternalInit puts the sub-entities back at
			// them each time the object is reused.
			for (int i = 0; i < m_SubEntities.Length; i++)
			{
				m_SubEntities[i].CacheStartingPosition();
			}
			// Sequential sounds are registered under this entity's ID. OnDestroy checks the same
			// condition and clears that registration.
			if (!m_PlayAllSFXSimultaneous && !AudioManager.IsInstanceNull && m_PlaySFXSequentially)
			{
				AudioManager.Instance.RegisterSequentialSFX(ID, m_ReactionSFXs, m_RepeatSFXSequence);
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (PhysicsUpdater != null)
			{
				PhysicsUpdater.UnregisterBehaviour(this);
			}

			if (!m_PlayAllSFXSimultaneous && !AudioManager.IsInstanceNull && m_PlaySFXSequentially)
			{
				AudioManager.Instance.ClearSequentialSFX(ID);
			}
		}

		public virtual void OnTriggerEnter2D(Collider2D other)
		{
			if (OnTriggerEnter != null)
			{
				OnTriggerEnter(this, other);
			}
			// Trigger events pass this object's collider with the other one. Collision events pass
			// the Collision2D as it is.
			CollisionMediator.Instance.AddTriggerEnter2D(m_Collider, other);
		}

		public virtual void OnTriggerExit2D(Collider2D other)
		{
			if (OnTriggerExit != null)
			{
				OnTriggerExit(this, other);
			}
			CollisionMediator.Instance.AddTriggerExit2D(m_Collider, other);
		}

		public virtual void OnTriggerStay2D(Collider2D other)
		{
			if (OnTriggerStay != null)
			{
				OnTriggerStay(this, other);
			}
			CollisionMediator.Instance.AddTriggerStay2D(m_Collider, other);
		}

		public virtual void OnCollisionEnter2D(Collision2D col)
		{
			if (OnCollisionEnter != null)
			{
				OnCollisionEnter(this, col);
			}
			CollisionMediator.Instance.AddCollisionEnter2D(col);
		}

		public virtual void OnCollisionStay2D(Collision2D col)
		{
			if (OnCollisionStay != null)
			{
				OnCollisionStay(this, col);
			}
			CollisionMediator.Instance.AddCollisionStay2D(col);
		}

		public virtual void OnCollisionExit2D(Collision2D col)
		{
			if (OnCollisionExit != null)
			{
				OnCollisionExit(this, col);
			}
			CollisionMediator.Instance.AddCollisionExit2D(col);
		}

		protected override void InternalInit()
		{
			base.InternalInit();

			if (m_PreCollisionVisuals != null)
			{
				m_PreCollisionVisuals.SetActive(true);
			}
			if (m_PostCollisionVisuals != null)
			{
				m_PostCollisionVisuals.SetActive(false);
			}
			if (m_BakedInParticles != null)
			{
				m_BakedInParticles.Stop();
			}
			// Turning the collider off and on again makes Unity treat existing overlaps as new
			// contacts, so a reused object can be hit again.
			if (m_Collider != null)
			{
				m_Collider.enabled = false;
				m_Collider.enabled = true;
			}

			m_HasTriggered = false;
			m_Velocity = Vector2.zero;
			m_RotationSpeed = 0f;
			m_TriggeredNearMiss = false;

			// Each sub-entity is put back at its start position before it is initialised with the
			// same Colorizer.
			for (int i = 0; i < m_SubEntities.Length; i++)
			{
				m_SubEntities[i].RestoreStartingPosition();
				m_SubEntities[i].Initialize(Colorizer);
			}

			if (m_PreCollisionVisuals != null)
			{
				m_PreCollisionSprites = m_PreCollisionVisuals.GetComponentsInChildren<AlriLix>(true);
			}
			if (m_PostCollisionVisuals != null)
			{
				m_PostCollisionSprites = m_PostCollisionVisuals.GetComponentsInChildren<AlriLix>(true);
			}

			// The flag keeps a reused object from registering twice. OnRemoved clears it so the
			// next init registers again.
			if (!m_PhysicsRegistered)
			{
				PhysicsUpdater.RegisterBehaviour(this);
				m_PhysicsRegistered = true;
			}
		}

		public void CacheStartingPosition()
		{
			m_StartingLocalPosition = transform.localPosition;
		}

		public void RestoreStartingPosition()
		{
			transform.localPosition = m_StartingLocalPosition;
		}

		/// <summary>
		/// The velocity and contact point are passed on unchanged to every sub-entity and to the
		/// slide setup. Disabling the collider stops this object from being hit again.
		/// </summary>
		public virtual void OnDestroyEntity(Vector2 velocity, Vector2 contactPoint)
		{
			m_HasTriggered = true;
			m_TriggeredNearMiss = false;

			if (m_PreCollisionVisuals != null)
			{
				m_PreCollisionVisuals.SetActive(false);
			}
			if (m_PostCollisionVisuals != null)
			{
				m_PostCollisionVisuals.SetActive(true);
			}
			if (m_BakedInParticles != null)
			{
				if (m_VelocityAffectsParticlesSpeed)
				{
					var main = m_BakedInParticles.main;
					// Keeps the curve's minimum and sets the maximum to 0.75 of the hit speed. A
					// hit at 20 m/s gives particles a start speed of up to 15.
					main.startSpeed = new ParticleSystem.MinMaxCurve(main.startSpeed.constantMin, PARTICLE_VELOCITY_MAGNITUDE * velocity.magnitude);

					//Set the rotation of the baked in particles to face away from the point of impact
					m_BakedInParticles.transform.up = contactPoint - (Vector2)m_BakedInParticles.transform.position;

					ParticleSystem[] childParticles = m_BakedInParticles.GetComponentsInChildren<ParticleSystem>();
					for (int i = 0; i < childParticles.Length; i++)
					{
						main = childParticles[i].main;
						main.startSpeed = new ParticleSystem.MinMaxCurve(main.startSpeed.constantMin, PARTICLE_VELOCITY_MAGNITUDE * velocity.magnitude);
					}
				}
                if (!m_BakedInParticles.gameObject.activeInHierarchy)
                {
					m_BakedInParticles.gameObject.SetActive(true);
                }
				m_BakedInParticles.Play();
			}

			if (!string.IsNullOrEmpty(m_OnDestroyedPooledParticles))
			{
				// The pooled effect is placed at this object's position and is not parented to it,
				// so it stays where the hit happened.
				GameObject particleSystem = RoadObjectPool.GetParticleSystem(m_OnDestroyedPooledParticles);
				if (particleSystem != null)
				{
					SelfCleaningParticleSystem gameParticleSystem = particleSystem.GetComponent<SelfCleaningParticleSystem>();
					if (gameParticleSystem != null)
					{
						gameParticleSystem.transform.position = transform.position;
						gameParticleSystem.Play(m_OnDestroyedPooledParticles);
					}
				}
			}
			if (m_Collider != null)
			{
				m_Collider.enabled = false;
			}
			for (int i = 0; i < m_SubEntities.Length; i++)
			{
				m_SubEntities[i].OnDestroyEntity(velocity, contactPoint);
			}

			switch (m_ReactionType)
			{
				case GameEntityCollidable.eReactionType.SLIDE:
					InitializeSlideReaction(velocity, contactPoint, true);
					break;
				case GameEntityCollidable.eReactionType.SLIDE_KEEP_ROTATION:
					InitializeSlideReaction(velocity, contactPoint, false);
					break;
			}
			OnDestroyMissionHook();
			OnDestroySoundEffects();
		}

		public override void OnRemoved()
		{
			base.OnRemoved();
			// Only unregisters when registration was recorded. Clearing the cached updater makes
			// the next lookup fetch it from the service locator again.
			if (m_PhysicsRegistered &&
				PhysicsUpdater != null)
			{
				m_PhysicsUpdater.UnregisterBehaviour(this);
				m_PhysicsUpdater = null;
				m_PhysicsRegistered = false;
			}
		}

		protected void InitializeSlideReaction(Vector2 impulseVelocity, Vector2 contactPoint, bool rotateObject)
		{
			m_Velocity = GetVelocity(impulseVelocity, contactPoint);
			if (rotateObject)
			{
				// Rotates the object so its up axis points from the contact point through its
				// centre.
				transform.up = ((Vector2)transform.position - contactPoint).normalized;
			}
		}

		protected void UpdateSlideReaction()
		{
			if (m_Velocity.sqrMagnitude == 0f)
			{
				return;
			}
			// Displacement this frame; particles are emitted in proportion to the distance
			// covered, with the fraction cut off. For example, 0.4 units times a multiplier of 5
			// gives 2 particles.
			Vector3 displacement = m_Velocity * Time.deltaTime;
			transform.position += displacement;
			if (m_BakedInParticles != null)
			{
				int numParticles = (int)(displacement.magnitude * m_ParticleDistanceEmissionsMultiplier);
				m_BakedInParticles.Emit(numParticles);
			}

			// Raising the friction to the frame time makes the slowdown independent of frame rate.
			// With friction 0.5, speed halves over one second whatever the frame length.
			m_Velocity *= Mathf.Pow(m_SlideFriction, Time.deltaTime);

			// Below about 1 km/h the slide stops for good and particle emission ends; the zero
			// check at the top then skips all later ticks.
			if (m_Velocity.magnitude <= NO_VELOCITY_THRESHOLD)
			{
				m_Velocity = Vector2.zero;
				if (m_BakedInParticles != null)
				{
					m_BakedInParticles.Stop();
				}
			}
		}

		/// <summary>
		/// Direction runs from the contact point through the object's centre. The share of hit
		/// speed kept is how well the hit lines up with that direction, never less than 0.1.
		/// Example: object at (0,1), contact at (0,0), impulse (0,10) gives (0,10) times
		/// m_VelocityMultiplier; impulse (10,0) gives a dot product of 0, clamped to 0.1, so the
		/// result is (0,1).
		/// </summary>
		protected Vector2 GetVelocity(Vector2 impulseVelocity, Vector2 contactPoint)
		{
			Vector2 velocityModifier = ((Vector2)transform.position - contactPoint).normalized;
			float rotationMod = Mathf.Max(MIN_VELOCITY_TRANSFER, Vector2.Dot(velocityModifier, impulseVelocity.normalized));
			return velocityModifier * rotationMod * impulseVelocity.magnitude * m_VelocityMultiplier;
		}

		protected virtual void OnNearMissTriggered()
		{
		}

		/// <summary>
		/// Gives the near-miss score and sends a mission event that adds 1 under
		/// NearMissMissionKey.
		/// </summary>
		protected virtual void OnNearMiss()
		{
			DispatchScoreEvent(ScoreController.eScoreType.NEAR_MISS);
			
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("MISSION_KEY", NearMissMissionKey);
			data.Add("ADDED_VALUE_KEY", 1);
			GameEventDispatcher.DispatchEvent(new MissionEvent(data));
		}

		private void CheckAvoid()
		{
			// The avoid score is used only when near misses are turned off (negative radius). It
			// is given once, when the object is no longer ahead of the player, it has not been
			// hit, and it either scores on avoid or is an insta-kill.
			if (!m_HasTriggered &&
				!IsAheadOfPlayer() &&
				gameObject.activeInHierarchy && //To Ensure we don't avoid when destroyed immediately upon spawn
				(AttributeData.ScoreOnAvoid || AttributeData.IsInstaKill) && AttributeData.NearMissRadius < 0f)
			{
				DispatchScoreEvent(ScoreController.eScoreType.ENTITY_AVOID);
				m_HasTriggered = true;
			}
		}

		private void CheckNearMiss()
		{
			if (m_HasTriggered ||
				AttributeData.NearMissRadius < 0)
			{
				return;
			}
			// Once the player has passed the object, an armed near miss is scored. If the player
			// never came close enough, nothing is scored, but the check keeps running.
			if(!IsAheadOfPlayer())
			{
				if (m_TriggeredNearMiss)
				{
					OnNearMiss();
					m_HasTriggered = true;
				}
				return;
			}
			if (!m_TriggeredNearMiss &&
				PlayerCar != null)
			{
				// Compares the centre-to-centre distance with the radius while the object is still
				// ahead. For example, a radius of 3 arms it when the centres are 2.5 apart.
				m_TriggeredNearMiss = Vector2.Distance(transform.position, PlayerCar.transform.position) <= AttributeData.NearMissRadius;
				if (m_TriggeredNearMiss)
				{
					OnNearMissTriggered();
				}
			}
		}

		/// <summary>
		/// True while the top edge of this collider is above the bottom edge of the player car's
		/// collider. With no player car or no collider it returns true, so neither the avoid check
		/// nor the near-miss check can fire.
		/// </summary>
		private bool IsAheadOfPlayer()
		{
			if (PlayerCar != null &&
				m_Collider != null)
			{
				float objectTopPoint = transform.position.y + (m_Collider.bounds.size.y * transform.lossyScale.y) / 2;
				float playerBottomPoint = PlayerCar.transform.position.y - (PlayerCar.Collider.bounds.size.y * PlayerCar.transform.lossyScale.y) / 2;
				return objectTopPoint > playerBottomPoint;
			}
			return true;
		}

		private void OnDestroyMissionHook()
		{
            var missionKeyToValue = new Dictionary<string, object>();
            missionKeyToValue.Add("OBJECT_ID_KEY", this.Data.m_AttributeID);
            missionKeyToValue.Add("ADDED_VALUE_KEY", 1);
            // Reads the current state of the player car from the service locator and casts it to
            // BaseCarState to report its StateValue.
            missionKeyToValue.Add("PLAYER_STATE", ((BBDrift.GameScene.BaseCarState)InGameServiceLocator.Instance.GetService<BBDrift.GameScene.PlayerCar>().Context.CurrentState).StateValue);
            GameEventDispatcher.DispatchEvent( new MissionEvent(missionKeyToValue));
		}

		private void OnDestroySoundEffects()
		{
			if (m_ReactionSFXs != null && m_ReactionSFXs.Length > 0)
			{
				// Sound modes are checked in order: all clips at once, then the registered
				// sequence, then one random clip panned by x position. That last mode needs
				// m_Random to be set.
				if (m_PlayAllSFXSimultaneous)
				{
					for (int i = 0; i != m_ReactionSFXs.Length; ++i)
					{
						AudioManager.Instance.PlaySFXClamped(m_ReactionSFXs[i], m_SFXReplayClampOverride > 0 ? m_SFXReplayClampOverride : MIN_VELOCITY_TRANSFER);
					}
				}
				else if (m_PlaySFXSequentially)
				{
					AudioManager.Instance.PlaySequentialAudio(this.ID, true, transform.position.x);
				}
				else if (m_Random != null)
				{
					AudioManager.Instance.PlayPaningSFX(m_ReactionSFXs[m_Random.Range(0, m_ReactionSFXs.Length)], transform.position.x, MIN_VELOCITY_TRANSFER);
				}
			}
		}

		/// <summary>
		/// ICollisionHandler methods
		/// </summary>

		public virtual CollisionMediator.eColliderType ColliderType()
		{
			return CollisionMediator.eColliderType.OBSTACLE;
		}

		public Collider2D Collider()
		{
			return m_Collider;
		}

		public GameObject GameObject()
		{
			return gameObject;
		}

		/// <summary>
		/// ======= Collisions =======
		/// </summary>

		public virtual void DoCollisionEnter(ICollisionHandler other, Collision2D collisionInfo)
		{

		}

		public virtual void DoCollisionEnterNoDamage(ICollisionHandler other, Collision2D collisionInfo)
		{
		}

		public virtual void DoCollisionStay(ICollisionHandler other, Collision2D collisionInfo)
		{
		}

		public virtual void DoCollisionStayNoDamage(ICollisionHandler other, Collision2D collisionInfo)
		{
		}

		public virtual void DoCollisionExit(ICollisionHandler other, Collision2D collisionInfo)
		{
		}

		public virtual void DoCollisionExitNoDamage(ICollisionHandler other, Collision2D collisionInfo)
		{
		}

		/// <summary>
		/// ======= Triggers =======
		/// </summary>

		public virtual void DoTriggerEnter(ICollisionHandler other)
		{
			// Either kind of car destroys the object. pointA of Collider2D.Distance is the point
			// on the car's collider, and a car with no Rigidbody2D counts as having zero velocity.
			if (other.ColliderType() == CollisionMediator.eColliderType.PLAYER_CAR ||
				other.ColliderType() == CollisionMediator.eColliderType.ENEMY_CAR)
			{
				if (other.Collider() != null)
				{
					Vector2 contactPoint = other.Collider().Distance(m_Collider).pointA;
					Vector2 otherVelocity = Vector2.zero;
					if (other.Collider().attachedRigidbody != null)
					{
						otherVelocity = other.Collider().attachedRigidbody.velocity;
					}
					OnDestroyEntity(otherVelocity, contactPoint);
				}
			}

			// A player hit scores ENTITY_HIT only for objects that do no damage, are not
			// insta-kill and are not a Pickup.
			if (other.ColliderType() == CollisionMediator.eColliderType.PLAYER_CAR)
			{
				if (Mathf.Approximately(AttributeData.DamageAmountOnCollision, 0f) &&
					!AttributeData.IsInstaKill &&
					!(this is Pickup))
				{
					DispatchScoreEvent(ScoreController.eScoreType.ENTITY_HIT);
				}
			}
		}

		public virtual void DoTriggerEnterNoDamage(ICollisionHandler other)
		{
		}

		public virtual void DoTriggerStay(ICollisionHandler other)
		{
		}

		public virtual void DoTriggerStayNoDamage(ICollisionHandler other)
		{
		}

		public virtual void DoTriggerExit(ICollisionHandler other)
		{
		}

		public virtual void DoTriggerExitNoDamage(ICollisionHandler other)
		{
		}
	}
}
