using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.BBDrift.VFX
{
    /// <summary>
    /// The rain of a boss fight: starts its particle systems when the boss shows up.
    /// </summary>
    public class RainController : MonoBehaviour
    {
        [SerializeField] private List<ParticleSystem> m_RainParticles = new List<ParticleSystem>();

        public void TriggerRainOn()
        {
            gameObject.SetActive(true);

            for (int i = 0; i < m_RainParticles.Count; ++i)
            {
                m_RainParticles[i].Play();
            }
        }
    }
}
