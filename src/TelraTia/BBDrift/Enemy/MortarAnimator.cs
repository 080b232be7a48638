/*
 * Drives the mortar enemy's visuals: two BudgeAnimator components, for the tank body and the
 * turret, play clips by name from the clip collection picked by the current damage state. Particle
 * lists, an electricity effect and vertex-coloured meshes supply the hit, death and shadow
 * visuals. Initialize must run first, since it resets the state to 0, installs that state's idle
 * clip and starts it looping, clears the electricity and colours the meshes. NextDamageState then
 * steps through the collections, and every play method reads whichever collection is current, so
 * later idle, hit and shot clips change with it. Shoot drives only the turret, while every other
 * clip goes to both animators through PlayAnimation.
 */
using TelraTia.BBDrift.VFX;
using TelraTia.BudgeAnimations;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.BBDrift.Enemy
{
    public class MortarAnimator : MonoBehaviour
    {
        private const float FIRING_ANIMATION_SPEED = 1.5f;
        private const float DEFAULT_ANIMATION_SPEED = 1.0f;

        /// <summary>
        /// One set of clips per damage state; each property returns the clip's name, which is what
        /// the animators' Play and SetIdleAnimations take, so reading one fails if that clip was
        /// left unassigned.
        /// </summary>
        [Serializable]
        public class ClipCollection
        {
            [SerializeField]
            private AnimationClip m_Idle;
            [SerializeField]
            private AnimationClip m_TakeDamage;
            [SerializeField]
            private AnimationClip m_TakeDamageTransition;
            [SerializeField]
            private AnimationClip m_ShootLeft;
            [SerializeField]
            private AnimationClip m_ShootRight;
            [SerializeField]
            private AnimationClip m_ShootDouble;

            public string Idle { get { return m_Idle.name; } }
            public string TakeDamage { get { return m_TakeDamage.name; } }
            public string TakeDamageTransition { get { return m_TakeDamageTransition.name; } }
            public string ShootLeft { get { return m_ShootLeft.name; } }
            public string ShootRight { get { return m_ShootRight.name; } }
            public string ShootDouble { get { return m_ShootDouble.name; } }
        }
        [SerializeField]
        private BudgeAnimator m_TankAnimator;
        [SerializeField]
        private BudgeAnimator m_TurretAnimator;
        [SerializeField]
        private ElectricityDamageEffect m_DamageElectricity;
        /// <summary>
        /// Ordered by damage state and indexed by m_StateIndex; it needs at least one entry,
        /// because CurrentClipCollection indexes it directly.
        /// </summary>
        [Space]
        [SerializeField]
        private List<ClipCollection> m_StateClipCollections = new List<ClipCollection>();

        [Space]
        [SerializeField]
        private List<ParticleSystem> m_HitExplosions = new List<ParticleSystem>();
        [SerializeField]
        private List<ParticleSystem> m_DeathExplosions = new List<ParticleSystem>();

        [Space]
        [SerializeField]
        private MeshFilter m_MainTexture;
        [SerializeField]
        private MeshFilter m_ShadowTexture;


        /// <summary>
        /// Kept in the range 0 to NumberOfStates - 1 by Initialize and NextDamageState.
        /// </summary>
        private int m_StateIndex;
        /// <summary>
        /// Either 0 or 1; it picks which single-barrel clip the next non-double shot uses.
        /// </summary>
        private int m_LastShotAnimIndex;

        /// <summary>
        /// Added to the electricity effect's target on each NextDamageState call.
        /// </summary>
        [SerializeField]
        private int m_BoltsPerState = 5;

        /// <summary>
        /// One table reused by PlayIdle and Shoot, cleared before each fill, so parameters from one
        /// call do not carry into the next.
        /// </summary>
        private Hashtable m_AnimationParamsHashtable = new Hashtable();

        public int NumberOfStates { get { return m_StateClipCollections.Count; } }
        private ClipCollection CurrentClipCollection { get { return m_StateClipCollections[m_StateIndex]; } }

        [ContextMenu("Initialize")]
        public void Initialize()
        {
            m_StateIndex = 0;
            m_TankAnimator.SetIdleAnimations(new string[] { CurrentClipCollection.Idle });
            m_TurretAnimator.SetIdleAnimations(new string[] { CurrentClipCollection.Idle });
            PlayIdle();

            m_DamageElectricity.SetEnabled(false);
            m_DamageElectricity.TargetActive = 0;

            InitShadow();
        }
        [ContextMenu("Next Damage State")]
        public void NextDamageState()
        {
            // Clamped at the last state: with 3 collections and the index already at 2, another
            // call keeps it at 2, but the bolt target below still grows.
            m_StateIndex = Mathf.Min(m_StateIndex + 1, NumberOfStates - 1);
            // Only the idle set is replaced here; this method does not start the new idle clip.
            m_TankAnimator.SetIdleAnimations(new string[] { CurrentClipCollection.Idle });
            m_TurretAnimator.SetIdleAnimations(new string[] { CurrentClipCollection.Idle });

            m_DamageElectricity.SetEnabled(true);
            // Accumulates from the 0 set by Initialize: with m_BoltsPerState at 5, two calls give
            // a target of 10.
            m_DamageElectricity.TargetActive += m_BoltsPerState;
        }

        [ContextMenu("Play Idle")]
        public void PlayIdle()
        {
            m_AnimationParamsHashtable.Clear();
            m_AnimationParamsHashtable.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.Loop);
            PlayAnimation(CurrentClipCollection.Idle, m_AnimationParamsHashtable);
        }
        [ContextMenu("Play TakeDamage")]
        public void TakeDamage()
        {
            // No parameter table is passed, so both animators receive null parameters.
            PlayAnimation(CurrentClipCollection.TakeDamage);
            m_HitExplosions.ForEach(explosion => { explosion.Play(); });
        }
        [ContextMenu("Play TakeDamageTransition")]
        public void TakeDamageTransition()
        {
            PlayAnimation(CurrentClipCollection.TakeDamageTransition);
            m_HitExplosions.ForEach(explosion => { explosion.Play(); });
        }
        [ContextMenu("Play Death")]
        public void Death()
        {
            // Reuses the current state's TakeDamage clip but plays the death explosion set instead
            // of the hit set.
            PlayAnimation(CurrentClipCollection.TakeDamage);
            m_DeathExplosions.ForEach(explosion => { explosion.Play(); });
        }

        public void Shoot(bool useDouble = false)
        {
            m_AnimationParamsHashtable.Clear();
            // Every shot, single or double, is queued and played at FIRING_ANIMATION_SPEED (1.5).
            m_AnimationParamsHashtable.Add(BudgeAnimator.eAnimationParameters.QUEUE, true);
            m_AnimationParamsHashtable.Add(BudgeAnimator.eAnimationParameters.SPEED, FIRING_ANIMATION_SPEED);
            if (!useDouble)
            {
                if (m_LastShotAnimIndex == 0)
                {
                    m_TurretAnimator.Play(CurrentClipCollection.ShootLeft, m_AnimationParamsHashtable);
                }
                else
                {
                    m_TurretAnimator.Play(CurrentClipCollection.ShootRight, m_AnimationParamsHashtable);
                }
                // Alternates barrels: starting from 0, shots go Left, Right, Left and so on;
                // double shots leave this index untouched, so the alternation resumes where it
                // stopped.
                m_LastShotAnimIndex = (++m_LastShotAnimIndex) % 2;
            }
            else
            {
                m_TurretAnimator.Play(CurrentClipCollection.ShootDouble, m_AnimationParamsHashtable);
            }
        }

        /// <summary>
        /// Sends the same clip and parameters to both animators so the body and turret stay in
        /// step.
        /// </summary>
        private void PlayAnimation(string name, Hashtable parameters = null)
        {
            m_TankAnimator.Play(name, parameters);
            m_TurretAnimator.Play(name, parameters);
        }

        // CUSTOM BECAUSE WE DONT KNOW HOW TO USE PROPER SHADERS
        private void InitShadow()
        {
            // Writes per-vertex colours as masks, white on every main-mesh vertex and black on
            // every shadow-mesh vertex, and is skipped if either filter is unassigned. The array
            // is sized from the main mesh and reused for the shadow mesh, so both meshes are
            // expected to have the same vertex count.
            if (m_MainTexture != null && m_ShadowTexture != null)
            {
                //grab tank vertex count
                int vertexCount = m_MainTexture.mesh.vertexCount;

                //set main sprite to white
                Color[] colors = new Color[vertexCount];
                for (int i = 0; i < colors.Length; i++)
                {
                    colors[i] = Color.white;
                }

                //White is used for main sprite mask
                m_MainTexture.mesh.colors = colors;

                //set shadow sprite to black
                for (int i = 0; i < colors.Length; i++)
                {
                    colors[i] = Color.black;
                }

                //Black is used for Shadow mask
                m_ShadowTexture.mesh.colors = colors;
            }
        }
    }
}
