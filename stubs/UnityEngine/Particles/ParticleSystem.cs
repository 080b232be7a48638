// Stand-in for UnityEngine.ParticleSystem (Unity engine): settings kept and a plain list of particles, emitted by Emit and the rate while playing, that die when their lifetime has passed; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1,
        Custom = 2
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed partial class ParticleSystem : Component
    {
        private static readonly List<ParticleSystem> s_All = new List<ParticleSystem>();

        // Main module.
        [SerializeField] private float m_Duration = 5f;
        [SerializeField] private bool m_Loop = true;
        [SerializeField] private MinMaxCurve m_StartDelay = 0f;
        [SerializeField] private MinMaxCurve m_StartLifetime = 5f;
        [SerializeField] private MinMaxCurve m_StartSpeed = 5f;
        [SerializeField] private MinMaxCurve m_StartSize = 1f;
        [SerializeField] private MinMaxCurve m_StartRotation = 0f;
        [SerializeField] private MinMaxGradient m_StartColor = Color.white;
        [SerializeField] private int m_MaxParticles = 1000;
        [SerializeField] private ParticleSystemSimulationSpace m_SimulationSpace = ParticleSystemSimulationSpace.Local;
        [SerializeField] private bool m_PlayOnAwake = true;
        // Emission module.
        [SerializeField] private bool m_EmissionEnabled = true;
        [SerializeField] private MinMaxCurve m_RateOverTime = 10f;
        // Color over lifetime module.
        [SerializeField] private MinMaxGradient m_ColorOverLifetime = Color.white;

        private readonly List<Particle> m_Particles = new List<Particle>();
        private readonly System.Random m_Random;
        private bool m_IsPlaying;
        private bool m_StopEmitting;
        private bool m_WasActive;
        private float m_Time;
        private float m_Delay;
        private float m_EmitCarry;

        static ParticleSystem()
        {
            EngineLoop.LateUpdateHooks += UpdateAll;
        }

        private ParticleSystem()
        {
            m_Random = new System.Random(GetInstanceID());
            s_All.Add(this);
        }

        #region Modules

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        #endregion

        #region State

        /// <summary>True from Play until emission has ended (Stop, or the duration of a system that does not loop) and every particle has died.</summary>
        public bool isPlaying => m_IsPlaying;

        public bool isStopped => !m_IsPlaying;

        public int particleCount => m_Particles.Count;

        #endregion

        #region Control

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Targets(withChildren)) ps.PlaySelf();
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem ps in Targets(withChildren)) ps.StopSelf(stopBehavior);
        }

        /// <summary>Adds count particles at the system's origin (its transform position, in its simulation space).</summary>
        public void Emit(int count)
        {
            for (int i = 0; i < count && m_Particles.Count < m_MaxParticles; i++) m_Particles.Add(NewParticle());
        }

        /// <summary>Copies the living particles; returns how many were copied.</summary>
        public int GetParticles(Particle[] particles)
        {
            if (particles == null) throw new ArgumentNullException(nameof(particles));
            int count = Math.Min(particles.Length, m_Particles.Count);
            m_Particles.CopyTo(0, particles, 0, count);
            return count;
        }

        /// <summary>Replaces the particles by the first size entries; those without remaining lifetime die at the next update.</summary>
        public void SetParticles(Particle[] particles, int size)
        {
            if (particles == null) throw new ArgumentNullException(nameof(particles));
            m_Particles.Clear();
            int count = Math.Min(Math.Min(size, particles.Length), m_MaxParticles);
            for (int i = 0; i < count; i++) m_Particles.Add(particles[i]);
        }

        private IEnumerable<ParticleSystem> Targets(bool withChildren)
        {
            if (!withChildren || m_GameObject == null) return new[] { this };
            return GetComponentsInChildren<ParticleSystem>();
        }

        private void PlaySelf()
        {
            if (IsNull(this) || m_GameObject == null || !m_GameObject.activeInHierarchy) return;
            if (m_IsPlaying && !m_StopEmitting) return;
            m_IsPlaying = true;
            m_StopEmitting = false;
            m_Time = 0f;
            m_EmitCarry = 0f;
            m_Delay = Sample(m_StartDelay);
        }

        private void StopSelf(ParticleSystemStopBehavior stopBehavior)
        {
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
            {
                m_Particles.Clear();
                m_IsPlaying = false;
                m_StopEmitting = false;
                return;
            }
            if (!m_IsPlaying) return;
            m_StopEmitting = true;
            if (m_Particles.Count == 0) m_IsPlaying = false;
        }

        #endregion

        #region Update

        private static void UpdateAll()
        {
            s_All.RemoveAll(ps => ps.m_IsDestroyed);
            float dt = Time.deltaTime;
            foreach (ParticleSystem ps in s_All.ToArray()) ps.Step(dt);
        }

        /// <summary>One frame: an object that turned inactive is stopped and cleared, one that turned active plays on awake.</summary>
        private void Step(float dt)
        {
            bool active = m_GameObject != null && m_GameObject.activeInHierarchy;
            if (!active)
            {
                if (m_WasActive) StopSelf(ParticleSystemStopBehavior.StopEmittingAndClear);
                m_WasActive = false;
                return;
            }
            if (!m_WasActive)
            {
                m_WasActive = true;
                if (m_PlayOnAwake && !m_IsPlaying) PlaySelf();
            }

            for (int i = m_Particles.Count - 1; i >= 0; i--)
            {
                Particle p = m_Particles[i];
                p.remainingLifetime -= dt;
                if (p.remainingLifetime <= 0f)
                {
                    m_Particles.RemoveAt(i);
                    continue;
                }
                p.position += p.velocity * dt;
                m_Particles[i] = p;
            }

            if (!m_IsPlaying) return;
            float from = m_Time;
            m_Time += dt;
            float end = m_Loop ? float.PositiveInfinity : m_Delay + m_Duration;
            if (!m_StopEmitting && m_EmissionEnabled)
            {
                float emitTime = Mathf.Max(0f, Mathf.Min(m_Time, end) - Mathf.Max(from, m_Delay));
                m_EmitCarry += Mathf.Max(0f, Sample(m_RateOverTime)) * emitTime;
                int count = (int)m_EmitCarry;
                m_EmitCarry -= count;
                Emit(count);
            }
            if ((m_StopEmitting || m_Time >= end) && m_Particles.Count == 0)
            {
                m_IsPlaying = false;
                m_StopEmitting = false;
            }
        }

        private Particle NewParticle()
        {
            bool world = m_SimulationSpace == ParticleSystemSimulationSpace.World && m_GameObject != null;
            float lifetime = Sample(m_StartLifetime);
            var p = new Particle
            {
                position = world ? transform.position : Vector3.zero,
                velocity = (world ? transform.forward : Vector3.forward) * Sample(m_StartSpeed),
                startLifetime = lifetime,
                remainingLifetime = lifetime,
                randomSeed = (uint)m_Random.Next()
            };
            return p;
        }

        private float Sample(MinMaxCurve curve)
            => curve.m_Mode == ParticleSystemCurveMode.TwoConstants
                ? Mathf.Lerp(curve.m_ConstantMin, curve.m_ConstantMax, (float)m_Random.NextDouble())
                : curve.m_ConstantMax;

        #endregion
    }
}
