// Stand-in for ParticleSystem.MainModule, EmissionModule, ColorOverLifetimeModule and Particle (Unity engine): module structs that write through to their system.
namespace UnityEngine
{
    public sealed partial class ParticleSystem
    {
        public struct MainModule
        {
            private readonly ParticleSystem m_ParticleSystem;

            internal MainModule(ParticleSystem particleSystem) { m_ParticleSystem = particleSystem; }

            public float duration { get { return m_ParticleSystem.m_Duration; } set { m_ParticleSystem.m_Duration = Mathf.Max(0.05f, value); } }
            public bool loop { get { return m_ParticleSystem.m_Loop; } set { m_ParticleSystem.m_Loop = value; } }
            public MinMaxCurve startDelay { get { return m_ParticleSystem.m_StartDelay; } set { m_ParticleSystem.m_StartDelay = value; } }
            public MinMaxCurve startLifetime { get { return m_ParticleSystem.m_StartLifetime; } set { m_ParticleSystem.m_StartLifetime = value; } }
            public MinMaxCurve startSpeed { get { return m_ParticleSystem.m_StartSpeed; } set { m_ParticleSystem.m_StartSpeed = value; } }
            public MinMaxCurve startSize { get { return m_ParticleSystem.m_StartSize; } set { m_ParticleSystem.m_StartSize = value; } }
            /// <summary>Radians.</summary>
            public MinMaxCurve startRotation { get { return m_ParticleSystem.m_StartRotation; } set { m_ParticleSystem.m_StartRotation = value; } }
            public MinMaxGradient startColor { get { return m_ParticleSystem.m_StartColor; } set { m_ParticleSystem.m_StartColor = value; } }
            public int maxParticles { get { return m_ParticleSystem.m_MaxParticles; } set { m_ParticleSystem.m_MaxParticles = Mathf.Max(0, value); } }
            public ParticleSystemSimulationSpace simulationSpace { get { return m_ParticleSystem.m_SimulationSpace; } set { m_ParticleSystem.m_SimulationSpace = value; } }
            public bool playOnAwake { get { return m_ParticleSystem.m_PlayOnAwake; } set { m_ParticleSystem.m_PlayOnAwake = value; } }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_ParticleSystem;

            internal EmissionModule(ParticleSystem particleSystem) { m_ParticleSystem = particleSystem; }

            public bool enabled { get { return m_ParticleSystem.m_EmissionEnabled; } set { m_ParticleSystem.m_EmissionEnabled = value; } }
            /// <summary>Particles a second while the system plays.</summary>
            public MinMaxCurve rateOverTime { get { return m_ParticleSystem.m_RateOverTime; } set { m_ParticleSystem.m_RateOverTime = value; } }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem m_ParticleSystem;

            internal ColorOverLifetimeModule(ParticleSystem particleSystem) { m_ParticleSystem = particleSystem; }

            public MinMaxGradient color { get { return m_ParticleSystem.m_ColorOverLifetime; } set { m_ParticleSystem.m_ColorOverLifetime = value; } }
        }

        public struct Particle
        {
            private Vector3 m_Position;
            private Vector3 m_Velocity;
            private float m_RemainingLifetime;
            private float m_StartLifetime;
            private uint m_RandomSeed;

            public Vector3 position { get { return m_Position; } set { m_Position = value; } }
            public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
            public float remainingLifetime { get { return m_RemainingLifetime; } set { m_RemainingLifetime = value; } }
            public float startLifetime { get { return m_StartLifetime; } set { m_StartLifetime = value; } }
            public uint randomSeed { get { return m_RandomSeed; } set { m_RandomSeed = value; } }
        }
    }
}
