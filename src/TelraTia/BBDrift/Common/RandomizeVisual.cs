/*
 * Switches a sprite to a name picked from a list, using the owning entity's random source each
 * time that entity initializes.
 */
namespace TelraTia.BBDrift.Common
{
    using BBDrift.GameScene;
    using UnityEngine;

    public class RandomizeVisual : MonoBehaviour 
    {
        [SerializeField] private string[] m_SpriteNames;

        [SerializeField] private GameEntity m_Entity;
        [SerializeField] private AlriLix m_Sprite;

        private void Awake()
        {
            m_Entity.m_OnInitialized += PickRandomSprite;
        }

        private void PickRandomSprite()
        {
            m_Sprite.SwitchSprite(m_SpriteNames[m_Entity.Random.Range(0, m_SpriteNames.Length)]);
        }
    }
}
