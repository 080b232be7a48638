/*
 * Gives a collidable entity health, a pooled health bar, a hit flash and sprite swaps between
 * normal, damaged and destroyed states. InternalInit builds the ignored-sprite set, sets up flash
 * materials once per instance, and then calls InitHealth, which subscribes to the HealthComponent
 * and attaches a health bar. Each positive hit calls OnHit, which lowers the blue channel of every
 * flashable sprite and starts m_BlinkTimer. Update fades that flash out until the timer's callback
 * restores blue. When health reaches zero, DestroyedFromHealthDepleted calls OnDestroyEntity,
 * which unsubscribes from the health events, releases the bar and fires the on-destroyed
 * triggerables.
 */
using System.Collections.Generic;
using TelraTia.BBDrift.Score;
using TelraTia.BBDrift.GameScene.Health;
using TelraTia.BBDrift.GameScene;
using UnityEngine;
using TelraTia.BBDrift.Configs;

namespace TelraTia.BBDrift.Common
{
    /// <summary>
    /// A destructible entity that has health.
    /// </summary>
    [RequireComponent(typeof(HealthComponent))]
    public class GameEntityDestructible : GameEntityCollidable
    {
        #region CONSTANTS

        /// <summary>
        /// If a state-changing sprite's GameObject name contains this text, its green channel is
        /// left alone when no color ramp profile is applied.
        /// </summary>
        private const string GREYSCALE_KEY = "Greyscale";
        /// <summary>
        /// Sprites whose current sprite name contains this text are left out of the flash set in
        /// InitMaterials.
        /// </summary>
        private const string SHADOW_KEY = "Shadow";

        /// <summary>
        /// Shader that InitMaterials and the state-sprite code force onto shared materials, so the
        /// flash color property exists on them.
        /// </summary>
        private const string FLASHING_COLOR_RAMP_SHADER = "BeatRider/FlashingColorRamp";
        private const string FLASHING_COLOR_SHADER_KEY = "_FlashColor";

        /// <summary>
        /// Upward speed passed to OnDestroyEntity when destruction comes from health loss rather
        /// than a collision.
        /// </summary>
        private const float BULLET_DESTROYED_VELOCITY = 5.0f;
        //Health Bar
        private const string HEALTH_BAR_KEY = "Prefabs/HealthBars/DestructableHealthBar";
        /// <summary>
        /// Caps the flash strength, so the blue channel never goes below 1 - 0.9 = 0.1 while
        /// blinking.
        /// </summary>
        private const float MAX_FLASH_RATIO = 0.9f;
        #endregion

        #region VARIABLES

        [Header("Destructible Object")]
        [SerializeField]
        protected HealthComponent m_HealthComponent;

        [SerializeField]
        protected Transform m_HealthBarAnchor;

        [SerializeField]
        protected AlriLix m_StateChangingSprite;

        [SerializeField]
        protected string m_NormalStateSprite;
        
        [SerializeField]
        protected string m_DamagedStateSprite;
        
        [SerializeField]
        protected string m_DestroyedStateSprite;

        [SerializeField]
        protected string m_HealthBarOveridePath;

        [SerializeField]
        protected List<Triggerable> m_OnDestroyedTriggered = new List<Triggerable>();

        [SerializeField]
        protected bool m_EnableFlash = true; //turn off flashing effect on this object

        /// <summary>
        /// Copied into m_IgnoredFlashSprites during InternalInit, and InitMaterials then uses it
        /// for fast exclusion lookups.
        /// </summary>
        [SerializeField]
        protected List<AlriLix> m_IgnoreFlashSpriteList = new List<AlriLix>();

        /// <summary>
        /// Flashable sprites, filled only on the first InitMaterials run and kept across pooled
        /// reuse.
        /// </summary>
        protected List<AlriLix> m_Sprites = new List<AlriLix>();
        
        /// <summary>
        /// Static, so the flash color is shared by every destructible and is written into each
        /// material when it is initialised.
        /// </summary>
        public static Color m_BlinkColor = Color.white;

        /// <summary>
        /// Static flash length in seconds, shared by all instances. Update divides by it to get the
        /// fade fraction.
        /// </summary>
        public static float m_BlinkDuration = 0.1f; //default flash duration

        /// <summary>
        /// Allows the placement of Progression Ramp Visuals.
        /// </summary>
        [Header("Color Ramp Initializer")]
        [SerializeField]
        protected ProgressionColorRamp m_ProgressionRamp;

        /// <summary>
        /// The MultiColorRampInitilizer
        /// </summary>
        [SerializeField]
        protected MultiColorRampInitilizer m_ColorRampInitializer;

        [SerializeField]
        protected string m_DefaultColorRampProfileName;

        //Caching
        protected DestructableHealthBar m_HealthBar;

        /// <summary>
        /// Its m_OnDone is set to ResetFlashingColor in InitMaterials. OnHit restarts it with
        /// m_BlinkDuration.
        /// </summary>
        private Timer m_BlinkTimer = new Timer(0, false);
        protected Shader m_ColorRampFlashingShader;
        /// <summary>
        /// Stays true across pooled reuse, so materials and the sprite list are set up only once
        /// per instance.
        /// </summary>
        protected bool m_FlashInit = false;
        /// <summary>
        /// Makes OnHit switch to the damaged sprite only on the first positive hit. InitHealth sets
        /// it from the starting health ratio.
        /// </summary>
        protected bool m_Damaged = false;
        private bool m_IsBlinking;

        /// <summary>
        /// Used as a set. Only the keys matter, and every value is 0.
        /// </summary>
        protected Dictionary<AlriLix, int> m_IgnoredFlashSprites = new Dictionary<AlriLix, int>();

        protected string m_HealthBarPath;

        /// <summary>
        /// Scratch values shared by the color loops, so the loops declare no locals.
        /// </summary>
        private Color m_CachedCol;
        private AlriLix m_CachedSprite;

        #endregion

        public WorldShifter WorldShifterRef { get; set; }

        /// <summary>
        /// Rates how long the current car's blaster needs to destroy this entity: health / DPS
        /// gives the seconds, and the result is the index of the first threshold at or above that
        /// time. Example: thresholds [2, 5, 10], health 300 and DPS 100 give 3 s, so the result is
        /// 1. Health 2000 gives 20 s, so the result falls back to the last index, 2. An empty list
        /// gives -1.
        /// </summary>
        public int CurrentDifficulty
        {
            get
            {
                float playerDps = PlayerCar.CurrentCarStats.WeaponData.BlasterDPS;
                float requiredPlayerSeconds = AttributeData.Health / playerDps;

                List<float> difficultyList = EntityAttributesDataManager.Instance.DifficultyRampsSecondsRequirements;

                for(int i = 0 ; i != difficultyList.Count ; ++i)
                {
                    if(requiredPlayerSeconds <= difficultyList[i])
                    {
                        return i;
                    }
                }

                return difficultyList.Count - 1;
            }
        }
        #region CORE
        
        protected virtual void Update()
        {
            if(m_BlinkTimer != null)
            {
                if(m_IsBlinking)
                {
                    // The fade fraction goes from 1.5 when the timer starts to 0.5 at the end.
                    // Clamped to 0.9, blue goes from 0.1 up to 0.5. Example: 0.03 s left of 0.1 s
                    // gives 0.3 + 0.5 = 0.8, so blue is 0.2.
                    float flashColorB = ( (m_BlinkTimer.TimeLeft / m_BlinkDuration) + 0.5f );

                    for(int i = 0; i < m_Sprites.Count; i++)
                    {
                        m_CachedSprite = m_Sprites[i];
                        if(m_CachedSprite != null)
                        {
                            m_CachedCol = m_CachedSprite.color;
                            m_CachedCol.b = 1.0f - Mathf.Min(flashColorB, MAX_FLASH_RATIO);
                            m_CachedSprite.color = m_CachedCol;
                        }
                    }
                }

                // Ticked after the color write. The timer's callback sets blue back to 1 and
                // clears m_IsBlinking.
                m_BlinkTimer.Update();
            }
        }

        protected override void InternalInit()
        {
            base.InternalInit();

            // Skipped when the dictionary already matches the list size, as it does on pooled
            // reuse. This must run before InitMaterials, which filters sprites against the
            // dictionary.
            if(m_IgnoreFlashSpriteList.Count > 0 && m_IgnoreFlashSpriteList.Count != m_IgnoredFlashSprites.Count)
            {                
                for(int i = 0; i < m_IgnoreFlashSpriteList.Count; i++)
                {
                    if(!m_IgnoredFlashSprites.ContainsKey(m_IgnoreFlashSpriteList[i]))
                    {   
                        m_IgnoredFlashSprites.Add(m_IgnoreFlashSpriteList[i], 0);
                    }
                }
            }

            InitMaterials();

            // OnDestroyEntity removes this handler. This path re-adds it on reuse, when
            // InitMaterials returns early, and the -= first keeps a single subscription.
            if(m_FlashInit)
            {
                m_HealthComponent.OnHit -= OnHit;
                m_HealthComponent.OnHit += OnHit;
            }

            if(m_StateChangingSprite != null && !string.IsNullOrEmpty(m_NormalStateSprite))
            {
                m_StateChangingSprite.SwitchSprite(m_NormalStateSprite);
                
                InitStateChangingColorRamp();

                // The shader is null when flashing is disabled, because InitMaterials then skips
                // its Shader.Find.
                if(m_ColorRampFlashingShader == null)
                {
                    m_ColorRampFlashingShader = Shader.Find(FLASHING_COLOR_RAMP_SHADER);
                }

                // This edits the shared material, so every renderer using that material gets the
                // shader change.
                Material stateChangingMat = m_StateChangingSprite.MeshRenderer.sharedMaterial;
                if(stateChangingMat.shader != m_ColorRampFlashingShader)
                {
                    Debudge.LogWarningFormat("MULTI_COLOR_RAMP", "TO IMPROVE PERFORMANCE, consider setting default shader of material {0} to {1}", stateChangingMat.name, m_ColorRampFlashingShader.name);
                    stateChangingMat.shader = m_ColorRampFlashingShader;
                }
            }

            for(int i = 0; i < m_OnDestroyedTriggered.Count; i++)
            {
                m_OnDestroyedTriggered[i].ResetTrigger();
            }

            if(m_ProgressionRamp != null)
            {
                // Picks ramp visuals from the difficulty tier that CurrentDifficulty computes from
                // the current car's DPS.
                m_ProgressionRamp.UpdateProgressionVisuals(CurrentDifficulty);
            }

            // Runs last so that m_ColorRampFlashingShader is already resolved for the
            // damaged-state shader check.
            InitHealth();
        }

        /// <summary>
        /// Override to allow for sub-class calls to the OnTriggerEnter GameEntity event. Allows for 
        /// multiple scripts to attach to the event without messing up the parent class.
        /// </summary>
        /// <param name="other"></param>
        public override void OnTriggerEnter2D(Collider2D other)
        {
            base.OnTriggerEnter2D(other);
        }

        /// <summary>
        /// When an object is removed, cleans up all data referencing it.
        /// </summary>
        public override void OnRemoved()
        {
            base.OnRemoved();

            // Nulling the bar after release keeps OnDestroyEntity and OnRemoved from returning the
            // same bar to the pool twice.
            if(m_HealthBar != null)
            {
            	RoadObjectPool.ReleaseHealthBar(m_HealthBarPath, m_HealthBar);
                m_HealthBar = null;
            }

            ResetColor();
        }
        #endregion

        /// <summary>
        /// Override call to Destroy on collision from a player entity
        /// </summary>
        /// <param name="velocity">Velocity of the colliding object, used to apply force onto the destructible object</param>
        public override void OnDestroyEntity(Vector2 velocity, Vector2 contactPoint)
        {
            //Destroy logic
            m_HealthComponent.OnHit -= OnHit;
            // Unsubscribing before the finishing Hit keeps that hit from flashing or re-entering
            // through DestroyedFromHealthDepleted, which itself calls this method.
            m_HealthComponent.OnHealthDepleted -= DestroyedFromHealthDepleted;

            if(m_HealthComponent.CurrentHealth > 0)
            {
                // Deals one more than the remaining health to force depletion. Example: 40 health
                // gives Hit(41).
                m_HealthComponent.Hit(m_HealthComponent.CurrentHealth + 1);
            }

            //Reset the health bar
            if(m_HealthBar != null)
            {
            	RoadObjectPool.ReleaseHealthBar(m_HealthBarPath, m_HealthBar);
                m_HealthBar = null;
            }

            for(int i = 0 ; i < m_OnDestroyedTriggered.Count ; ++i)
            {
                m_OnDestroyedTriggered[i].Trigger(this);
            }

            // The base call runs after the triggers fire.
            base.OnDestroyEntity(velocity, contactPoint); 
        }

        /// <summary>
        /// Initillize all material propertites containing flash effects. The blink effect is a white hue which is typically
        /// trigger when being hit, included but not limited to a trigger collider.
        /// </summary>
        private void InitMaterials()
        {
            // m_FlashInit makes this a one-time setup per instance. If m_EnableFlash is false, no
            // sprites are collected and OnHit is never subscribed here.
            if(!m_FlashInit && m_EnableFlash) //ignore if already initlized for our pooling method, "m_FlashInit"
            {
            	m_ColorRampFlashingShader = Shader.Find(FLASHING_COLOR_RAMP_SHADER);

				m_BlinkTimer.m_OnDone = ResetFlashingColor;

                // Includes inactive children, so sprites that are disabled at init still get the
                // flash material.
                AlriLix[] alriLixChildren = gameObject.GetComponentsInChildren<AlriLix>(true);
                for(int i = 0; i < alriLixChildren.Length; i++)
                {
                    m_CachedSprite = alriLixChildren[i];

                    if(!m_CachedSprite.CurrentSprite.Contains(SHADOW_KEY) && !m_IgnoredFlashSprites.ContainsKey(m_CachedSprite))
                    {
                        m_Sprites.Add(m_CachedSprite);

                        MeshRenderer renderer = m_CachedSprite.MeshRenderer;
                        if(renderer != null && renderer.sharedMaterial != null)
                        {
                            Material mat = renderer.sharedMaterial;
                            if(mat != null)
                            {
                            	if(mat.shader != m_ColorRampFlashingShader)
                            	{
                                    Debudge.LogWarningFormat("MULTI_COLOR_RAMP", "TO IMPROVE PERFORMANCE, consider setting default shader of material {0} to {1}", mat.name, m_ColorRampFlashingShader.name);
                            		mat.shader = m_ColorRampFlashingShader;
                            	}

                            	// Writes the shared static blink color into the material's flash
                            	// property. Sprites that are skipped keep whatever value their
                            	// material already has.
                            	mat.SetColor(FLASHING_COLOR_SHADER_KEY, m_BlinkColor);
                            }
                        }
                    }
                }

                m_HealthComponent.OnHit -= OnHit;
                m_HealthComponent.OnHit += OnHit;

                m_FlashInit = true;
            }
        }

        private void InitHealth()
        {
            m_HealthComponent.OnHealthDepleted -= DestroyedFromHealthDepleted;
            m_HealthComponent.OnHealthDepleted += DestroyedFromHealthDepleted;
            // After this, Ratio below 1 means the entity starts out already damaged.
            m_HealthComponent.Initialize(AttributeData.Health, false);

            //Health Bar init
            m_HealthBarPath = string.IsNullOrEmpty(m_HealthBarOveridePath) ? HEALTH_BAR_KEY : m_HealthBarOveridePath;
            // Uses the override path only when one is set. The path is stored so the same pool key
            // is used when the bar is released.
            m_HealthBar = RoadObjectPool.GetHealthBar(m_HealthBarPath) as DestructableHealthBar;
            if(m_HealthBar != null)
            {
                if(m_HealthBarAnchor != null)
                {
                    m_HealthBar.transform.parent = m_HealthBarAnchor;
                }
                else
                {
                    m_HealthBar.transform.parent = transform;
                }

                // Resets local position and scale after reparenting, so a reused bar sits exactly
                // on its anchor at unit scale.
                m_HealthBar.transform.localPosition = Vector3.zero;
                m_HealthBar.transform.localScale = Vector3.one;
                m_HealthBar.Initialize(m_HealthComponent);
                m_HealthBar.PoolKey = m_HealthBarPath;
            }

            // The damaged sprite is shown here because OnHit swaps it only on a new hit, and
            // m_Damaged must match so OnHit doesn't swap again.
            if(m_HealthComponent.Ratio < 1.0f)
            {
                // Damage object if already damaged from previous route.
                if(m_StateChangingSprite != null && !string.IsNullOrEmpty(m_DamagedStateSprite))
                {
                    m_StateChangingSprite.SwitchSprite(m_DamagedStateSprite);

                    Material stateChangingMat = m_StateChangingSprite.MeshRenderer.sharedMaterial;
                    if(stateChangingMat.shader != m_ColorRampFlashingShader)
                    {
                        Debudge.LogWarningFormat("MULTI_COLOR_RAMP", "TO IMPROVE PERFORMANCE, consider setting default shader of material {0} to {1}", stateChangingMat.name, m_ColorRampFlashingShader.name);
                        stateChangingMat.shader = m_ColorRampFlashingShader;
                    }
                }

                m_Damaged = true;
            }
            else
            {
                m_Damaged = false;
            }
        }

        protected void InitStateChangingColorRamp()
        {             
            // A named profile on the initializer takes priority. Otherwise the green channel is
            // zeroed (see the channel notes in OnHit), unless the object name contains the
            // greyscale key.
            if(m_ColorRampInitializer != null && !string.IsNullOrEmpty(m_DefaultColorRampProfileName))
            {
                m_ColorRampInitializer.SetProfile(m_DefaultColorRampProfileName, false);
            }
            else if(!m_StateChangingSprite.gameObject.name.Contains(GREYSCALE_KEY))
            {
                m_CachedCol = m_StateChangingSprite.color;
                m_CachedCol.g = 0.0f;
                m_StateChangingSprite.color = m_CachedCol;
            }
        }

        #region FLASH
        /// <summary>
        /// Handler for HealthComponent.OnHit. A zero or negative amount changes nothing.
        /// </summary>
        protected virtual void OnHit(float amount)
        {
            /*
            No Green = Crate Destroyed State
                1 -> Regular Destroyed Crate
                (1 -> 100)/200 -> Glowing Destroyed White
                0 -> Glowing Destroyed Orange
            No Blue = Crate Health Bar State
                0 -> Regular Crate
                (1 -> 255)/255 -> Flash Crate
            */

            // Should only triggered once when the amount is greater than 0 since the hit method is called every frame for each bullet the gun has.
            if(!m_Damaged && amount > 0)
            {
                if(m_StateChangingSprite != null && !string.IsNullOrEmpty(m_DamagedStateSprite))
                {
                    m_StateChangingSprite.SwitchSprite(m_DamagedStateSprite);

                    Material stateChangingMat = m_StateChangingSprite.MeshRenderer.sharedMaterial;
                    if(stateChangingMat.shader != m_ColorRampFlashingShader)
                    {
                        Debudge.LogWarningFormat("MULTI_COLOR_RAMP", "TO IMPROVE PERFORMANCE, consider setting default shader of material {0} to {1}", stateChangingMat.name, m_ColorRampFlashingShader.name);
                        stateChangingMat.shader = m_ColorRampFlashingShader;
                    }
                }

                m_Damaged = true;
            }
            
            // Each positive hit restarts the timer and sets blue straight to the strongest flash
            // (0.1). Update then fades it.
            if(m_EnableFlash && amount > 0)
            {
                m_BlinkTimer.Start(m_BlinkDuration);
                m_IsBlinking = true;

                for(int i = 0; i < m_Sprites.Count; i++)
                {
                    m_CachedSprite = m_Sprites[i];
                    if(m_CachedSprite != null)
                    {
                        m_CachedCol = m_CachedSprite.color;
                        m_CachedCol.b = 1.0f - MAX_FLASH_RATIO;
                        m_CachedSprite.color = m_CachedCol;
                    }
                }
            }
        }

        /// <summary>
        /// ResetFlashingColor does the actual channel restore, and only while a flash is active.
        /// </summary>
        private void ResetColor()
        {
            for(int i = 0; i < m_Sprites.Count; i++)
            {
                m_CachedSprite = m_Sprites[i];
                if(m_CachedSprite != null)
                {
                    m_CachedCol = Color.white;
                }
            }

            ResetFlashingColor();
        }

        /// <summary>
        /// Timer callback to reset flash
        /// </summary>
        private void ResetFlashingColor()
        {
            // The guard stops OnRemoved from touching colors when no flash is active.
            if(m_IsBlinking)
            {
                for(int i = 0; i < m_Sprites.Count; i++)
                {
                    m_CachedSprite = m_Sprites[i];
                    if(m_CachedSprite != null)
                    {
                        m_CachedCol = m_CachedSprite.color;
                        m_CachedCol.b = 1.0f;
                        m_CachedSprite.color = m_CachedCol;
                    }
                }

                m_IsBlinking = false;
            }
        }
        #endregion

        #region HEALTH
        /// <summary>
        /// Callback from Health component on dying.
        /// </summary>
        private void DestroyedFromHealthDepleted()
        {
            // The sprite swap happens before OnDestroyEntity, so the destroyed look is in place
            // when the triggers and the base destroy logic run.
            if(m_StateChangingSprite != null && !string.IsNullOrEmpty(m_DestroyedStateSprite))
            {
                m_StateChangingSprite.SwitchSprite(m_DestroyedStateSprite);
            }

            OnDestroyEntity(Vector2.up * BULLET_DESTROYED_VELOCITY, transform.position);
            // The score event is sent only on this health-depletion path, not when OnDestroyEntity
            // is called directly.
            DispatchScoreEvent(ScoreController.eScoreType.ENTITY_DESTROY);
        }
        #endregion
    }
}
