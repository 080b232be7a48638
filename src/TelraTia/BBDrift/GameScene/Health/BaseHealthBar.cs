namespace TelraTia.BBDrift.GameScene.Health
{
    using UnityEngine;

    /// <summary>
    /// A health bar bound to a HealthComponent: it follows the component's hits and heals, and shows or hides its
    /// renderers.
    /// </summary>
    public abstract class BaseHealthBar : MonoBehaviour
    {
        [SerializeField] protected HealthComponent m_HealthComponent;

        private bool m_IsEnabled = true;

        #region Properties

        public HealthComponent HealthComponent
        {
            get { return m_HealthComponent; }
        }

        /// <summary>
        /// Whether the bar is shown.
        /// </summary>
        public bool IsEnabled
        {
            get { return m_IsEnabled; }
        }

        #endregion

        /// <summary>
        /// Binds the bar to a health component (the one it already holds when none is given) and shows it.
        /// </summary>
        public void Initialize(HealthComponent healthComponent = null)
        {
            if (m_HealthComponent != null)
            {
                m_HealthComponent.OnHit -= OnHit;
                m_HealthComponent.OnHealed -= OnHeal;
            }

            if (healthComponent != null)
            {
                m_HealthComponent = healthComponent;
            }

            m_HealthComponent.OnHit += OnHit;
            m_HealthComponent.OnHealed += OnHeal;

            Show();
            OnLayoutUI();
            OnInitialized();
        }

        public virtual void Show()
        {
            SetRenderersEnabled(true);
        }

        public virtual void Hide()
        {
            SetRenderersEnabled(false);
        }

        protected virtual void OnInitialized()
        {
        }

        protected virtual void OnHit(float damage)
        {
        }

        protected virtual void OnHeal(float amount)
        {
        }

        protected virtual void OnLayoutUI()
        {
        }

        protected virtual void OnDestroy()
        {
            if (m_HealthComponent != null)
            {
                m_HealthComponent.OnHit -= OnHit;
                m_HealthComponent.OnHealed -= OnHeal;
            }
        }

        private void SetRenderersEnabled(bool isEnabled)
        {
            m_IsEnabled = isEnabled;

            Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].enabled = isEnabled;
            }
        }
    }
}
