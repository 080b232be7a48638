/*
 * Runs a flying boss that moves, fires and raises shields by playing scripted or randomly chosen
 * patterns, each a list of timed sequences. Each finished move reported by the movement controller
 * calls OnMoveDone, which picks a pattern when needed and plays its next sequence. That sequence
 * sets the move, toggles trigger events such as the shield, and queues evenly spaced shots that
 * TryFiring and Fire chain through the two shot timers. Falling to half health starts a harder,
 * briefly invulnerable second phase, and depleted health stops firing and plays a death sequence
 * before m_OnDeath. Player death stops firing after a short delay and swaps to idle patterns until
 * OnPlayerRevived.
 */
namespace TelraTia.BBDrift.GameScene
{
	using Common;
	using GameModes;
	using UnityEngine;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using Utilities.Particle;
	using TelraTia.BudgeAnimations;

	public class FlyingBossEntity : GameEntityDestructible
	{
		protected readonly Vector3 CENTER_BATTLEFIELD_POSITION = Vector3.zero;
		protected const float SECOND_PHASE_START_RATIO = 0.5f;
		protected const float PARTICLE_DEPTH = -5f;
		protected const float RUN_AWAY_DURATION = 1.5f;
		protected const float INTRO_DURATION = 0.75f;
		protected const float ON_PLAYER_DEATH_STOP_FIRING_DELAY = 0.1f;
		protected const string SHIELD_START_ANIM_KEY = "Boss_Shield_Start";
		protected const string SHIELD_IDLE_ANIM_KEY = "Boss_Shield_Idle";
		protected const string SHIELD_END_ANIM_KEY = "Boss_Shield_End";

		/// <summary>
		/// Invoked when the death sequence finishes; OnDeath adds its value to the sequencer at
		/// that moment, so it must be assigned before then, and later reassignment is not seen.
		/// </summary>
		public Action m_OnDeath;

		[SerializeField]
		protected HeliMovementController m_MovementController;
		[SerializeField]
		protected HeliFiringComponent m_FiringComponent;
		[SerializeField]
		protected GameObject m_SideShieldPrefab;
        [SerializeField]
        protected GameObject m_FrontBackShieldPrefab;
		[SerializeField]
		protected BoxCollider2D m_ShieldCollider;
		[SerializeField]
		protected Transform m_TopShieldAnchor;
		[SerializeField]
		protected Transform m_DownShieldAnchor;
		[SerializeField]
		protected Transform m_LeftShieldAnchor;
		[SerializeField]
		protected Transform m_RightShieldAnchor;

		[Header("SFX")]
		[SerializeField]
		protected AudioClip[] m_OnDamageTakenSFX;
		[SerializeField]
		protected AudioClip m_OnShieldHitSFX;

		[SerializeField]
		protected List<sPattern> m_Patterns = new List<sPattern>();
		[SerializeField]
		protected List<ExplosionGlow> m_GlowList = new List<ExplosionGlow>();

        protected TelraTia.BBDrift.Configs.HelicopterPatternConfig m_PatternConfig;
		/// <summary>
		/// When it holds patterns, GetNextPattern cycles through them in order instead of choosing
		/// at random.
		/// </summary>
		protected Queue<sPattern> m_ScriptedPatternQueue = new Queue<sPattern>();
        protected sShot m_CurrentShot;
        protected sPattern m_CurrentPattern;
        /// <summary>
        /// Shots of the sequence being played, each carrying its delay after the previous shot;
        /// emptied when a new sequence starts, on death and when the player dies.
        /// </summary>
        protected Queue<sShot> m_QueuedShots = new Queue<sShot>();
        /// <summary>
        /// m_ShotDelayTimer holds off the first shot by the sequence's FiringStartDelay, then
        /// m_NextShotTimer spaces the rest by each shot's Delay.
        /// </summary>
        protected Timer m_NextShotTimer = new Timer();
        protected Timer m_ShotDelayTimer = new Timer();
        protected BBDriftTimer m_OnPlayerDeathStopFiringTimer = new BBDriftTimer(ON_PLAYER_DEATH_STOP_FIRING_DELAY);
        protected sHeliSequence m_CurrentSequence;
        /// <summary>
        /// Points at m_CurrentSequence, the next sequence to play, until it passes the last one;
        /// reaching the sequence count makes the next OnMoveDone choose a new pattern.
        /// </summary>
        protected int m_CurrentSequenceIndex;
        /// <summary>
        /// Random pattern choice skips patterns whose Difficulty is above this.
        /// </summary>
        protected int m_CurrentDifficulty;

        /// <summary>
        /// Cleared by death and FlyAway; while false, OnMoveDone plays nothing and Fire does not
        /// attack.
        /// </summary>
        protected bool m_IsAlive = true;
        protected bool m_IsSecondPhase = false;
		protected List<BudgeAnimator> m_SideShields;
		protected List<BudgeAnimator> m_FrontBackShields;
		protected bool m_IsShieldOn = false;
		protected bool m_IsPlayerDead = false;
		protected Action<string> m_OnShieldStartAnimationDone = null;
		protected Action<string> m_OnShieldEndAnimationDone = null;
		/// <summary>
		/// The entity's own collider, saved by InitShield and restored when the shield ends.
		/// </summary>
		protected Collider2D m_DefaultCollider = null;

		/// <summary>
		/// Hit particles in spawn order, released to the pool once stopped.
		/// </summary>
		protected Queue<ParticleSystem> m_OnHitParticles = new Queue<ParticleSystem>();

		protected bool m_RanAway = false;

		protected virtual float SecondPhaseThreshold { get { return SECOND_PHASE_START_RATIO; } }

		#region Accessors

		public HeliFiringComponent FiringComponent { get { return m_FiringComponent; } }
		public Health.HealthComponent HealthComponent { get { return this.m_HealthComponent; } }

		#endregion

		#region MonoBehaviours

		protected override void Update()
		{
			base.Update();

			// The timers are ticked here each frame, and their done callbacks run the delayed
			// firing and the player-death stop.
			if(m_OnPlayerDeathStopFiringTimer != null)	m_OnPlayerDeathStopFiringTimer.Update();

			if(m_NextShotTimer != null)	m_NextShotTimer.Update();
			if(m_ShotDelayTimer != null) m_ShotDelayTimer.Update();
		
			// Only the oldest particle is checked, so at most one is released per frame, and a
			// newer one that stops first waits behind it.
			if(m_OnHitParticles.Count > 0)
			{
				if(m_OnHitParticles.Peek().isStopped)
				{
					RoadObjectPool.ReleaseParticleSystem(ROAD_POOL_KEY_EXPLOSION, m_OnHitParticles.Dequeue().gameObject);
				}
			}
		}

		protected override void Awake()
		{
			base.Awake();

			// Both shield prefabs go through the asset bundle helper before InitShield
			// instantiates them.
			AssetBundleHelper.Instance.SetAlriLixBundle(m_SideShieldPrefab);
			AssetBundleHelper.Instance.SetAlriLixBundle(m_FrontBackShieldPrefab);
		}

		#endregion

		#region Public API

		public virtual void Init()
		{
			// Config difficulties are merged before any pattern is chosen.
			LoadConfigs();

			// Game difficulty is shifted down by one and kept at zero or above: level 1 gives 0,
			// level 3 gives 2.
			m_CurrentDifficulty = Mathf.Max(InGameServiceLocator.Instance.GetService<GameModeController>().DifficultyLevel - 1, 0);

			m_IsPlayerDead = false;
			m_IsAlive = true;
			m_IsSecondPhase = false;
			m_IsShieldOn = false;
			m_MovementController.SeedRandom(this.m_Random);
			m_MovementController.Init(this.PlayerCar.MovementController.CameraMover, this.PlayerCar.CameraController, this.WorldShifterRef);
			m_MovementController.OnMoveDone += OnMoveDone;
			m_HealthComponent.OnHealthDepleted += OnDeath;
			this.PlayerCar.Health.OnHealthDepleted += OnPlayerDied;
			// The callbacks are stored once so ToggleShield hands the same delegates to every
			// shield animation.
			m_OnShieldStartAnimationDone = OnShieldStartAnimationDone;
			m_OnShieldEndAnimationDone = OnShieldEndAnimationDone;
			InitShield();
			InitHealth();
			InitFiring();
		}

		public void SetRampProfile(string profile)
		{
			m_DefaultColorRampProfileName = profile;
			m_ColorRampInitializer.SetProfile(profile);
		}

		#endregion

		#region Protected API

		protected override void InternalInit()
		{
			base.InternalInit();

			// Init reruns through InternalInit, so a difficulty set by OverrideDifficulty before
			// it is replaced.
			Init();
		}

		protected virtual void LoadConfigs()
		{				
			m_PatternConfig = ConfigLoader.Instance.HelicopterPatternConfig;
			// The config must be loaded first: the list constructor throws on a null Patterns
			// list.
			var configPatterns = new List<TelraTia.BBDrift.Configs.HelicopterPatternConfig.Pattern>(m_PatternConfig.ActiveConfig.Patterns);

			for (int i=0; i<m_Patterns.Count; i++)
			{
				// Find yields a default Pattern with a null ID when nothing matches, so for
				// patterns with an ID the check below tells a match from none and leaves the
				// inspector difficulty in place.
				var pattern = configPatterns.Find(x => x.ID == m_Patterns[i].ID);

				if (pattern.ID == m_Patterns[i].ID)				
				{
					// sPattern is a struct, so the list element is copied, changed and written
					// back.
					var tempPattern = m_Patterns[i];
					tempPattern.Difficulty = pattern.Difficulty;
					m_Patterns[i] = tempPattern;
				}
			}
		}

		protected virtual void InitFiring()
		{		
			m_FiringComponent.AddColliderToIgnoreCollision(m_Collider);				
		}

		protected virtual void InitHealth()
		{

		}

		private void InitShield()
		{
			m_SideShields = new List<TelraTia.BudgeAnimations.BudgeAnimator>();
			m_FrontBackShields = new List<TelraTia.BudgeAnimations.BudgeAnimator>();

			// Two side shields on left and right, two front-back shields on top and bottom, all
			// hidden until ToggleShield turns them on.
			InstantiateShield(m_SideShieldPrefab, m_LeftShieldAnchor, m_SideShields);
			InstantiateShield(m_SideShieldPrefab, m_RightShieldAnchor, m_SideShields);
			InstantiateShield(m_FrontBackShieldPrefab, m_TopShieldAnchor, m_FrontBackShields);
			InstantiateShield(m_FrontBackShieldPrefab, m_DownShieldAnchor, m_FrontBackShields);

			// The shield collider stays off until ToggleShield swaps it in; the current collider
			// is kept to swap back.
			m_ShieldCollider.enabled = false;
			m_DefaultCollider = this.Collider();
		}

        private void InstantiateShield(GameObject prefab, Transform anchor, List<BudgeAnimator> shieldAnimatorList)
		{
			var shield = Instantiate(prefab, anchor);
			var animator = shield.GetComponent<TelraTia.BudgeAnimations.BudgeAnimator>();
			// Automatic and default clips are cleared, leaving only the clips requested by
			// ToggleShield and the shield callbacks.
			animator.PlayAutomatically = false;
			animator.DefaultAnimations = new AnimationClip[]{};
			shieldAnimatorList.Add(animator);
			shield.SetActive(false);
		}

		public virtual void OnIntroDone()
		{
			// When OnMoveDone is next raised, m_CurrentPattern has no ID, so the first pattern is
			// chosen there.
			m_MovementController.SetMovement(HeliMovementController.eMovementType.Intro, 0, 0, INTRO_DURATION);
		}

		public override void OnDestroyEntity(Vector2 velocity, Vector2 contactPoint)
		{

		}

		public override void DoTriggerEnter(ICollisionHandler other)
		{
			// Only projectile hits make an effect; damage is not handled in this method.
			if(other.ColliderType() == CollisionMediator.eColliderType.PROJECTILE)
			{	
                // A null from the pool skips the effect; the particle is parented to the boss so
                // it follows it, placed at the projectile, and queued for release by Update or
                // OnDestroy.
                GameObject particle = RoadObjectPool.GetParticleSystem(ROAD_POOL_KEY_EXPLOSION);
                if(particle != null)
                {
                    particle.transform.parent = this.transform;
                    particle.transform.position = other.Collider().gameObject.transform.position;
                    particle.SetActive(true);
                    
                    ParticleSystem ps = particle.GetComponent<ParticleSystem>();

                    m_OnHitParticles.Enqueue(ps);

                    ps.Play();
                }
			}
		}

		public void SetInvulnerable()
		{
			m_HealthBar.Hide();

			// LockInvulnerable is separate from the Invulnerable flag that the shield and the
			// second phase toggle.
			m_HealthComponent.LockInvulnerable = true;
		}

		public void OverrideDifficulty(int difficulty)
		{
			// Init recomputes difficulty, so call this after Init for it to hold; it changes which
			// patterns GetNextPattern allows.
			m_CurrentDifficulty = difficulty;			
		}

		public void OverrideBossAnchors(float topBuffer, float AvailableScreenHeight)
		{
			m_MovementController.OverrideBattleFieldTopBuffer(topBuffer);
			m_MovementController.OverrideScreenHeightAvailableRatio(AvailableScreenHeight);
		}

		public void FlyAway()
		{
			// Clearing m_IsAlive stops OnMoveDone from chaining patterns and Fire from attacking
			// once this move ends.
			m_IsAlive = false;
			m_MovementController.SetMovement(HeliMovementController.eMovementType.FlyAway, 0, 0, RUN_AWAY_DURATION, DG.Tweening.Ease.InQuad);
		}

		public void OnPlayerDied()
		{
			OnPlayerDied(ON_PLAYER_DEATH_STOP_FIRING_DELAY);
		}

		public void OnPlayerDied(float delay)
		{
			// Unsubscribing first keeps a single subscription however often the player dies.
			m_OnPlayerDeathStopFiringTimer.m_OnDone -= OnPlayerDeathStopFiring;
			m_OnPlayerDeathStopFiringTimer.m_OnDone += OnPlayerDeathStopFiring;
			m_OnPlayerDeathStopFiringTimer.Start(delay);
		}

		public void OnPlayerRevived()
		{
			// Only the flag is cleared; the running idle pattern finishes and GetNextPattern then
			// resumes normal choice.
			m_IsPlayerDead = false;
		}

		public void SetScriptedPatterns(List<sPattern> patterns)
		{
			// Replaces any earlier script; an empty list returns the boss to random choice.
			m_ScriptedPatternQueue.Clear();

			for (int i=0; i<patterns.Count; i++){
				m_ScriptedPatternQueue.Enqueue(patterns[i]);
			}
		}

		#endregion

		#region Pattern

		protected sPattern GetNextPattern()
		{
			// A dead player gets a fresh two-second idle pattern with no shots every time.
			if(m_IsPlayerDead)
			{
				return GetIdlePattern();
			}
			else if(m_ScriptedPatternQueue != null && m_ScriptedPatternQueue.Count > 0)
			{
				// Dequeuing and re-enqueuing rotates the queue, so scripted patterns repeat in
				// order: A, B, C, A, B and so on.
				var pattern = m_ScriptedPatternQueue.Dequeue();
				m_ScriptedPatternQueue.Enqueue(pattern);
				return pattern;
			}
			else
			{
                // Candidates are patterns at or below the current difficulty other than the one
                // just played; with difficulty 1, patterns of difficulty 0 and 1 qualify.
                List<sPattern> patterns = new List<sPattern>();
				
				for (int i=0; i<m_Patterns.Count; i++)
				{
					if(m_CurrentDifficulty >= m_Patterns[i].Difficulty)
					{
						if(m_Patterns[i].ID != m_CurrentPattern.ID)
						{
							patterns.Add(m_Patterns[i]);
						}
					}
				}

				if(patterns.Count > 0)
				{
					return patterns[m_Random.Range(0, patterns.Count)];
				}
				else
				{
					// If that leaves none, for example when the only eligible pattern was just
					// played, any pattern may be chosen, including harder ones.
					return m_Patterns[m_Random.Range(0, m_Patterns.Count)];
				}
			}
		}
		#endregion

		#region Movements

		protected virtual void OnSecondPhaseStart()
		{
			// Difficulty rises by two for both pattern choice and the firing component: 0 becomes
			// 2.
			m_CurrentDifficulty += 2;
			m_FiringComponent.Difficulty = m_CurrentDifficulty;

			m_IsSecondPhase = true;
			// The boss stays invulnerable until OnSecondPhaseAnimDone reports the power-up
			// animation finished.
			m_HealthComponent.Invulnerable = true;

			var time = m_MovementController.SetToSecondPhase(OnSecondPhaseAnimDone);
			// The returned time becomes a NoMove hold, so the boss stays in place for the
			// power-up.
			m_MovementController.SetMovement(HeliMovementController.eMovementType.NoMove, 0, 0, time);
			// The hold's Animate has played an idle over the power-up: play it again, for the hold.
			m_MovementController.SetToSecondPhase(OnSecondPhaseAnimDone);
		}

		protected virtual void OnSecondPhaseAnimDone(string anim)
		{
			m_HealthComponent.Invulnerable = false;
		}

		protected virtual void OnMoveDone(HeliMovementController.eMovementType type)
		{
			if (m_IsAlive)
			{
				// No ID means no pattern yet or the idle pattern, which has none; an index past
				// the end means the pattern is finished.
				if (string.IsNullOrEmpty(m_CurrentPattern.ID) || m_CurrentSequenceIndex >= m_CurrentPattern.Sequences.Count)
				{
					CalculateNextPattern();
				}
                
				// The tell callback then plays the sequence, so the sequence waits for the tell.
				if (m_CurrentSequence.ShowTellBefore)
				{
					ShowTell(PlayNextSequence);
				}
				else
				{
					PlayNextSequence();
				}
			}
		}

		protected void ShowTell(Action callback, bool playOverDuration = false, float duration = 1f)
		{
			m_MovementController.ShowTell(callback, playOverDuration, duration);
		}

        protected void PlayNextSequence()
        {
			// Trigger events run before the move and shots; one sequence can turn one event on and
			// another off.
			if(m_CurrentSequence.TriggerOn != eSequenceTriggerEvent.None)
			{
				TriggerSequenceEvent(true, m_CurrentSequence.TriggerOn);
			}

			if(m_CurrentSequence.TriggerOff != eSequenceTriggerEvent.None)
			{
				TriggerSequenceEvent(false, m_CurrentSequence.TriggerOff);
			}

            m_MovementController.SetMovement(m_CurrentSequence.MovementType, m_CurrentSequence.Lane, m_CurrentSequence.Height, m_CurrentSequence.Duration, m_CurrentSequence.EaseType);

			if(m_CurrentSequence.ShowTellDuring)
			{
				ShowTell(m_MovementController.ResetAnimate, true, m_CurrentSequence.Duration);
			}

			//Stop any shooting from previous sequence
			if (m_NextShotTimer.IsStarted && !m_NextShotTimer.IsDone && !m_IsPlayerDead)
			{
				// A shot still waiting on its delay is fired at once instead of dropped; the
				// follow-up Fire schedules is cancelled by Stop and the rest by the Clear below.
				Fire();
				m_NextShotTimer.Stop();
			}

            m_QueuedShots.Clear();

			var shot = m_CurrentSequence.Shot;
			m_FiringComponent.EnabledMultiLocationFiring = m_CurrentSequence.EnableMultiFiringLocations;
            // Spacing between bursts so shots span from FiringStartDelay to Duration minus
            // FiringEndBuffer: Duration 5, start delay 1, end buffer 1 and 4 bursts give 3 / 3 =
            // 1, so shots at 1, 2, 3 and 4 seconds. With one burst the float division is by zero,
            // but no later burst uses it.
            var shrinkage = (m_CurrentSequence.Duration - m_CurrentSequence.FiringStartDelay - m_CurrentSequence.FiringEndBuffer) / (m_CurrentSequence.NumberOfBurst - 1);
            for (int i = 0; i < m_CurrentSequence.NumberOfBurst; i++)
            {
				if(i == 0)
				{
					// The first burst has no delay of its own, since FiringStartDelay covers it;
					// every burst copies the sequence's shot so the template's Delay is never
					// changed.
					m_QueuedShots.Enqueue(new sShot(shot, 0f));
				}
				else
				{
					m_QueuedShots.Enqueue(new sShot(shot, shrinkage)); 
				}
                
            }

			// Without a start delay the first burst fires within this call.
			if(m_CurrentSequence.FiringStartDelay > 0)
			{
	            m_ShotDelayTimer.Start(m_CurrentSequence.FiringStartDelay);
	            // Assigning m_OnDone replaces any earlier callback rather than adding one.
	            m_ShotDelayTimer.m_OnDone = TryFiring;
			}
			else
			{
				TryFiring();
			}
			// Advancing here leaves m_CurrentSequence at the sequence the next OnMoveDone will
			// play.
			m_CurrentSequenceIndex++;

			//Keep the last sequence
			if (m_CurrentSequenceIndex < m_CurrentPattern.Sequences.Count)
			{
				m_CurrentSequence = m_CurrentPattern.Sequences[m_CurrentSequenceIndex];
			}
		}

		protected void CalculateNextPattern()
		{
			m_CurrentPattern = GetNextPattern();
			m_CurrentSequenceIndex = 0;
			// The pattern needs at least one sequence; an empty list throws here.
			m_CurrentSequence = m_CurrentPattern.Sequences[m_CurrentSequenceIndex];
		}

		#endregion

		#region Firing

		protected virtual void TryFiring()
        {
            // Each call takes one shot and Fire calls back here, so the queue drains shot by shot,
            // at once for zero delays and through m_NextShotTimer otherwise.
            if (m_QueuedShots.Count > 0)
            {
                m_CurrentShot = m_QueuedShots.Dequeue();

                if (m_CurrentShot.Delay > 0)
                {
                    m_NextShotTimer.Start(m_CurrentShot.Delay);
                    m_NextShotTimer.m_OnDone = Fire;
                }
                else
                {
                    Fire();
                }
            }
        }

        protected virtual void Fire()
        {
            // After death or FlyAway the chain stops here and the rest of the queue stays unfired.
            if (m_IsAlive)
            {
                if(m_CurrentShot.AttackType == HeliFiringComponent.eAttackType.ArcStaggered)
                {
                    m_FiringComponent.Attack(m_CurrentShot, m_CurrentSequence.Duration);
                }
                else
                {
                    m_FiringComponent.Attack(m_CurrentShot, 0);
                }
                TryFiring();
            }
        }

		#endregion

		#region Shield

		protected virtual void ToggleShield(bool isOn)
		{
			// One parameter table is shared by every shield's Play call.
			var anim = new Hashtable();

			// Acts only on a change of state, so repeated on or off requests just restate
			// m_IsShieldOn.
			if(isOn && !m_IsShieldOn)
			{
				for(int i = 0; i != m_SideShields.Count; i++) {
					m_SideShields[i].gameObject.SetActive(true);
				}

				for(int i = 0; i != m_FrontBackShields.Count; i++) {
					m_FrontBackShields[i].gameObject.SetActive(true);
				}

				// Invulnerable from the start of the shield animation until the end animation
				// finishes.
				m_HealthComponent.Invulnerable = true;

                anim.Add(BudgeAnimator.eAnimationParameters.CLIP_ENDED_CALLBACK, m_OnShieldStartAnimationDone);
                anim.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.Once);

				for(int i = 0; i != m_SideShields.Count; i++) {
					m_SideShields[i].Play(SHIELD_START_ANIM_KEY, anim);
				}

				for(int i = 0; i != m_FrontBackShields.Count; i++) {
					m_FrontBackShields[i].Play(SHIELD_START_ANIM_KEY, anim);
				}

				// The shield collider takes over as m_Collider and the default one is disabled, so
				// hits land on the shield shape.
				if(m_ShieldCollider != null)
				{
					m_Collider = m_ShieldCollider;
					m_Collider.enabled = true;
					m_DefaultCollider.enabled = false;
				}
			}
			else if(!isOn && m_IsShieldOn)
			{
				// Turning off only starts the end animation; shields stay visible, invulnerable
				// and on the shield collider until OnShieldEndAnimationDone.
				anim.Add(BudgeAnimator.eAnimationParameters.CLIP_ENDED_CALLBACK, m_OnShieldEndAnimationDone);
				anim.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.Once);

				for(int i = 0; i != m_SideShields.Count; i++) {
					m_SideShields[i].Play(SHIELD_END_ANIM_KEY, anim);
				}

				for(int i = 0; i != m_FrontBackShields.Count; i++) {
					m_FrontBackShields[i].Play(SHIELD_END_ANIM_KEY, anim);
				}
			}
			
			m_IsShieldOn = isOn;
		}

		protected virtual void OnShieldStartAnimationDone(string anim)
		{	
			// The shield may have been turned off while the start animation played; then the idle
			// loop is skipped.
			if(m_IsShieldOn)
			{
				var animParams = new Hashtable();
				animParams.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.Loop);

				for(int i = 0; i != m_SideShields.Count; i++) {
					m_SideShields[i].Play(SHIELD_IDLE_ANIM_KEY, animParams);
				}

				for(int i = 0; i != m_FrontBackShields.Count; i++) {
					m_FrontBackShields[i].Play(SHIELD_IDLE_ANIM_KEY, animParams);
				}
			}
		}

		protected virtual void OnShieldEndAnimationDone(string anim)
		{
			// If the shield was turned back on during the end animation, it is left up.
			if(!m_IsShieldOn)
			{
				if(m_ShieldCollider != null)
				{
					m_Collider = m_DefaultCollider;
					m_Collider.enabled = true;
					m_ShieldCollider.enabled = false;
				}
				
				m_HealthComponent.Invulnerable = false;

				for(int i = 0; i != m_SideShields.Count; i++) {
					m_SideShields[i].gameObject.SetActive(false);
				}

				for(int i = 0; i != m_FrontBackShields.Count; i++) {
					m_FrontBackShields[i].gameObject.SetActive(false);
				}
			}
		}

		#endregion

		#region Behaviours

		protected override void OnHit(float amount)
		{
			base.OnHit(amount);

			// Positive damage plays a random damage sound; zero or less while shielded plays the
			// shield-hit sound.
			if(amount > 0)
			{
				if(m_OnDamageTakenSFX != null && m_OnDamageTakenSFX.Length > 0 && m_Random != null)
				{
					AudioManager.Instance.PlayPaningSFX(m_OnDamageTakenSFX[m_Random.Range(0,m_OnDamageTakenSFX.Length)], transform.position.x);
				}
			}
			else
			{
				if(m_IsShieldOn)
				{
					if(m_OnShieldHitSFX != null)
					{
						AudioManager.Instance.PlayPaningSFX(m_OnShieldHitSFX, transform.position.x);
					}
				}
			}

			// The second phase starts once, the first time the health ratio reaches half or less:
			// 0.5 or 0.3 starts it, 0.51 does not.
			if(m_HealthComponent.Ratio <= SECOND_PHASE_START_RATIO && !m_IsSecondPhase)
			{
				OnSecondPhaseStart();
			}
		}

		[ContextMenu("OnDeath")]
		protected virtual void OnDeath()
		{
			// Besides halting pattern chaining and firing, enemy projectiles, queued shots and
			// both shot timers are cleared.
			m_IsAlive = false;
			var projectile = InGameServiceLocator.Instance.GetService<ProjectileController>();
			projectile.RemoveAllEnnemyProjectiles();

			m_QueuedShots.Clear();

			m_NextShotTimer.Stop();
			m_ShotDelayTimer.Stop();

			PlayerCar.OnBossDefeated();
			PlayerCar.Health.Invulnerable = true;
			if (m_HealthBar != null)
			{
				// The health bar returns to its pool and the reference is dropped so it is not
				// used again.
				RoadObjectPool.ReleaseHealthBar(m_HealthBarPath, m_HealthBar);
				m_HealthBar = null;
			}

			// The boss holds still for 2.5 seconds while the death sequence plays.
			m_MovementController.SetMovement(HeliMovementController.eMovementType.NoMove, 0, 0, 2.5f);

			var sequence = Instantiate(SingletonComponent<LoadingManager>.Instance.GetAsset("Prefabs/GameEntities/Enemies/DeathSequence") as GameObject);
			sequence.transform.parent = this.transform;
			sequence.transform.localPosition = Vector3.back * 1f;
			var deathSequence = sequence.GetComponent<Enemy.DeathSequencer>();
			deathSequence.Play();
			deathSequence.m_OnSequenceDone += m_OnDeath;
		}

		protected override void OnDestroy()
		{
			// Every tracked particle is released, stopped or not, since Update will no longer run
			// for them.
			while (m_OnHitParticles.Count > 0)
			{
				RoadObjectPool.ReleaseParticleSystem(ROAD_POOL_KEY_EXPLOSION, m_OnHitParticles.Dequeue ().gameObject);
            }

			m_OnHitParticles.Clear();

			m_OnPlayerDeathStopFiringTimer.m_OnDone = null;

			base.OnDestroy();
		}

		protected virtual void TriggerSequenceEvent(bool isOn, eSequenceTriggerEvent triggered)
		{
			// Only Shield is handled; other values do nothing.
			switch(triggered)
			{
				case eSequenceTriggerEvent.Shield:
				{
					ToggleShield(isOn);
					break;
				}
			}
		}

		#endregion

		#region Private

		private sPattern GetIdlePattern()
		{
			// One two-second Idle sequence with NumberOfBurst 0, so no shots are queued; its null
			// ID makes OnMoveDone choose again when it ends.
			sPattern pattern = new sPattern();
			pattern.Sequences = new List<sHeliSequence>();
			var sequence = new sHeliSequence();
			sequence.MovementType = HeliMovementController.eMovementType.Idle;
			sequence.Duration = 2f;
			pattern.Sequences.Add(sequence);

			return pattern;
		}

		private void OnPlayerDeathStopFiring()
		{
			// Pointing at the last index ends the current pattern after one more sequence, after
			// which GetNextPattern returns idle patterns.
			m_IsPlayerDead = true;

			m_CurrentSequenceIndex = m_CurrentPattern.Sequences.Count - 1;

			var projectile = InGameServiceLocator.Instance.GetService<ProjectileController>();
			projectile.RemoveAllEnnemyProjectiles();

			m_QueuedShots.Clear();

			m_NextShotTimer.Stop();
			m_ShotDelayTimer.Stop();
		}

		#endregion

		#region Data

		public enum eSequenceTriggerEvent
		{
			None = 0,
			Shield = 1
		}

		/// <summary>
		/// One timed step of a pattern: a move, optional tells, trigger events and NumberOfBurst
		/// copies of Shot spread over Duration.
		/// </summary>
		[Serializable]
		public struct sHeliSequence
		{
			public string ID;
			public float Duration;
			[Tooltip("This will pause the sequence while the animation plays.")]
			public bool ShowTellBefore;
			[Tooltip("This will override other animation and play the tell animation over the duration.")]
			public bool ShowTellDuring;
			public HeliMovementController.eMovementType MovementType;
			public DG.Tweening.Ease EaseType;
			public int Lane;
			public int Height;
			public int NumberOfBurst;
			public float FiringStartDelay;
			public float FiringEndBuffer;
			public bool EnableMultiFiringLocations;
			public sShot Shot;
			public eSequenceTriggerEvent TriggerOn;
			public eSequenceTriggerEvent TriggerOff;
		}

		/// <summary>
		/// Difficulty is the lowest m_CurrentDifficulty at which random choice may pick the
		/// pattern; LoadConfigs overwrites it from the config by matching ID.
		/// </summary>
		[Serializable]
		public struct sPattern
		{
			public string ID;
			public int Difficulty;
			public List<sHeliSequence> Sequences;
		}

        /// <summary>
        /// A class, not a struct, so queued bursts are built with the copy constructor and never
        /// share or change the template's Delay.
        /// </summary>
        [Serializable]
        public class sShot
        {
            /// <summary>
            /// Set per burst by PlayNextSequence: the wait before this shot after the previous one.
            /// </summary>
            [HideInInspector]
            public float Delay;
            public HeliFiringComponent.eAttackType AttackType;
            public bool IsAimed;
            public float ArcAngle;
            public float ArcDirection;
            public float ArcGapPosition;
            public float ArcGapAngle;
            public int ProjectileInArc;
            public float LaserDuration;
            public float LaserWarningTime;
            public CarUtilities.ePickup Pickup;
			[Range(0f,1f)][Tooltip("This ONLY works for pickup attack type.")]
			public float SpawnAbovePickupOdds = 1f;
			public float ProjectileSpeedMod = 1f;

            public sShot()
            {
                
            }

			/// <summary>
			/// Copies every field but Delay, which comes from the argument; a new field must be
			/// added here or bursts lose it.
			/// </summary>
			public sShot(sShot shot, float delay)
            {
                Delay = delay;
                AttackType = shot.AttackType;
                IsAimed = shot.IsAimed;
				SpawnAbovePickupOdds = shot.SpawnAbovePickupOdds;
				ArcAngle = shot.ArcAngle;
				ArcGapPosition = shot.ArcGapPosition;
				ArcGapAngle = shot.ArcGapAngle;
				ArcDirection = shot.ArcDirection;
				ProjectileInArc = shot.ProjectileInArc;
				ProjectileSpeedMod = shot.ProjectileSpeedMod;
                LaserDuration = shot.LaserDuration;
                LaserWarningTime = shot.LaserWarningTime;
                Pickup = shot.Pickup; 
            }
        }

		#endregion
	}
}
