/*
 * Shows exactly one of several child objects, picked with the owning entity's random source each
 * time that entity finishes initializing.
 */
namespace TelraTia.BBDrift.Common
{
    using UnityEngine;

    public class RandomVisualGameObject : MonoBehaviour
    {
        [SerializeField] private GameObject[] m_Visuals;
        [SerializeField] private GameEntity m_Entity;

        private void Awake()
        {
            m_Entity.m_OnInitialized += PickRandomVisual;
        }

        private void PickRandomVisual()
        {
            for(int i = 0; i != m_Visuals.Length; ++i)
            {
                // Every visual is hidden first so only the picked one stays active.
                m_Visuals[i].SetActive(false);
            }

            m_Visuals[m_Entity.Random.Range(0, m_Visuals.Length)].SetActive(true);
        }
    }
}
