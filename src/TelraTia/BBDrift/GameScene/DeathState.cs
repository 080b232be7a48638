/*
 * Death state that, on entry, spawns one pooled explosion particle system per entry in the
 * character's explosion data, each parented here with its own start delay. Each update returns
 * finished systems to the pool and ends the state once none remain. GoToEndState refuses to end
 * while explosions or an animation are still playing. OnEnd only stops running and fires the done
 * callback once.
 */
using TelraTia.BBDrift.Common;
using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    public class DeathState : TransitionState
    {
        protected RoadObjectPool m_RoadObjectPool;

        protected List<ParticleSystem> m_DeathExplosions = new List<ParticleSystem>();

        protected override string AnimationName
        {
            get
            {
                return null;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            if (!InGameServiceLocator.IsInstanceNull)
            {
                m_RoadObjectPool = InGameServiceLocator.Instance.GetService<RoadObjectPool>();
            }
        }

        public override void OnBegin()
        {
            base.OnBegin();

            // Each Vector4 holds a local position in x, y and z and a start delay in seconds in w;
            // the implicit conversion to the Vector3 localPosition drops w.
            Vector4[] t_ExplosionPositions = ((CarContext)CurrentContext).CurrentCharacterData.m_ExplosionPositionsTimes;

            if (t_ExplosionPositions != null && t_ExplosionPositions.Length > 0)
            {
                if (m_RoadObjectPool != null)
                {
                    for (int i = 0; i < t_ExplosionPositions.Length; i++)
                    {
                        ParticleSystem t_Particles = m_RoadObjectPool.GetParticleSystem("Particles/Explosion").GetComponent<ParticleSystem>();
                        t_Particles.transform.parent = transform;
                        t_Particles.transform.localPosition = t_ExplosionPositions[i];

                        ParticleSystem.MainModule t_Main = t_Particles.main;
                        ParticleSystem.MinMaxCurve t_CurveTime = t_Main.startDelay;
                        t_CurveTime.constant = t_ExplosionPositions[i].w;
                        t_Main.startDelay = t_CurveTime;

                        t_Particles.Play();

                        m_DeathExplosions.Add(t_Particles);
                    }
                }
            }
            else
            {
                // With no explosion data and no animation there is nothing to wait for, so the
                // state ends at once.
                if (AnimationName == null)
                {
                    GoToEndState();
                }
            }
        }

        public override void UpdateState()
        {
            base.UpdateState();

            if (m_RoadObjectPool != null && m_DeathExplosions.Count > 0)
            {
                // A system counts as finished once it has stopped and has no live particles.
                // Collecting them into a separate list lets the loop remove them from
                // m_DeathExplosions safely.
                List<ParticleSystem> t_DeathParticleSystems = m_DeathExplosions.FindAll(x => { return (!x.isPlaying && x.particleCount == 0); });

                for (int i = 0; i < t_DeathParticleSystems.Count; i++)
                {
                    m_DeathExplosions.Remove(t_DeathParticleSystems[i]);

                    m_RoadObjectPool.ReleaseParticleSystem("Particles/Explosion", t_DeathParticleSystems[i].gameObject);
                }

                if (m_DeathExplosions.Count == 0)
                {
                    GoToEndState();
                }
            }
        }

        public override void GoToEndState()
        {
            // Blocks ending while explosions remain or the torso animator is still playing; the
            // animator is checked only when this state has an animation name.
            if (m_DeathExplosions.Count != 0 || (AnimationName != null && m_Animators[0].IsPlaying()))
            {
                return;
            }

            base.GoToEndState();
        }

        public override void OnEnd()
        {
            // Does not call the base OnEnd. The callback is cleared after it is invoked, so it
            // fires at most once per assignment.
            m_IsRunning = false;

            if (OnStateDone != null)
            {
                OnStateDone();
                OnStateDone = null;
            }
        }
    }
}
