/*
 * World-space health bar for a destructible entity that packs its shader input into the sprite
 * colour: red holds the fill ratio, and green and blue hold the sprite's left and right world x
 * edges. It stays hidden at full health and appears on the first hit that removes health.
 */
namespace TelraTia.BBDrift.GameScene.Health
{
    using Common;
    using UnityEngine;

    public class DestructableHealthBar : BaseHealthBar
    {
        [SerializeField] protected AlriLix m_HealthBarSprite;
        public string PoolKey { get; set; }
        protected Color m_BarData = new Color(1.0f, 1.0f, 1.0f);
        private const float MIN_HEALTH_BAR_REMAINING = 0.05f;
        protected float m_SpriteExtend = 1.0f;
        private const string HEALTH_BAR_SHADER = "BBDrift/HealthBar";

        /// <summary>
        /// The edges are rewritten each frame because the bar moves with its owner, and the
        /// rotation is reset to keep the bar upright.
        /// </summary>
        protected void LateUpdate()
        {
            if (IsEnabled)
            {
                m_BarData.g = m_HealthBarSprite.gameObject.transform.position.x - m_SpriteExtend;
                m_BarData.b = m_HealthBarSprite.gameObject.transform.position.x + m_SpriteExtend;
                m_HealthBarSprite.color = m_BarData;
                gameObject.transform.rotation = Quaternion.identity;
            }
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Reading material gives this renderer its own instance, so the shader swap leaves the
            // shared material alone.
            if (m_HealthBarSprite.MeshRenderer.material.shader.name.Equals(HEALTH_BAR_SHADER) == false)
            {
                m_HealthBarSprite.MeshRenderer.material.shader = Shader.Find(HEALTH_BAR_SHADER);
            }

            m_SpriteExtend = m_HealthBarSprite.MeshRenderer.bounds.extents.x;
            m_BarData.r = m_HealthComponent.Ratio;

            if(m_BarData.r == 1.0f)
            {
                Hide();
            }

            m_BarData.g = m_HealthBarSprite.gameObject.transform.position.x - m_SpriteExtend;
            m_BarData.b = m_HealthBarSprite.gameObject.transform.position.x + m_SpriteExtend;
            m_HealthBarSprite.color = m_BarData;
        }

        protected override void OnHit(float damage)
        {
            m_BarData.r = m_HealthComponent.Ratio;

            // A hit while invulnerable reports 0 damage, so it doesn't reveal the bar.
            if(m_BarData.r < 1 && damage > 0.0f)
            {
                Show();
            }

            // Any non-empty bar shows at least 5%: a ratio of 0.02 draws as 0.05, while 0 stays
            // empty.
            if (m_BarData.r > 0)
            {
                m_BarData.r = Mathf.Max(MIN_HEALTH_BAR_REMAINING, m_BarData.r);
            }

            m_HealthBarSprite.color = m_BarData;
        }

        public override void Show()
        {
            // Re-reads the extent because renderer bounds are world-space and may have changed
            // since init.
            m_SpriteExtend = m_HealthBarSprite.MeshRenderer.bounds.extents.x;
            if(transform.position.z != -40)
            {
                Vector3 position = transform.position;
                position.z = -40;
                transform.position = position;
            }
            base.Show();
        }

        protected override void OnHeal(float amount) { }

        protected override void OnLayoutUI() { }

        [ContextMenu("recalculate sprite")]
        private void RecalcualteSprite()
        {
            m_SpriteExtend = m_HealthBarSprite.MeshRenderer.bounds.extents.x;
        }
    }
}
