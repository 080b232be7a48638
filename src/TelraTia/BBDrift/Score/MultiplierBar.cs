/*
 * Drives a fill bar by packing values into each bar sprite's color. Red holds the fill ratio,
 * green and blue hold the left and right world x edges, and alpha keeps the sprite's own alpha.
 * SetFill either writes a ratio at once or starts a timer whose update and done callbacks ease the
 * bar toward the target. OnAwake, called through the execution-order interface, measures the edges
 * and subscribes to the timer, so it has to run before any animated fill.
 */
using TelraTia.BBDrift.ExecutionOrder;

using UnityEngine;

namespace TelraTia.BBDrift.Score {
    public class MultiplierBar : MonoBehaviour, IOrderableExecution {
        [SerializeField] private AlriLix[] m_BarSprites = default;
        [SerializeField] private AlriLix m_BackgroundSprite = default;
        [SerializeField] private ParticleSystem m_IdleParticles = default;
        [SerializeField] private ParticleSystem m_MultiplierUpParticles = default;
        [Space]
        [SerializeField] private AlriLix m_GlowSprite = default;
        [SerializeField] private MinMaxFloat m_GlowRange = default;

        [SerializeField] private float m_FillTime = 0.2f;

        ////permanents
        Color m_BarData = new Color(1, 1, 1);
        BBDriftTimer m_Timer = new BBDriftTimer(0, true);

        ////temporary
        float m_StartRatio = 0f;
        float m_CurrentRatio = 0f;
        float m_TargetRatio = 0f;

        public bool IsEnabled => this.enabled;

        public string Name => this.name;

        void LateUpdate() {
            m_Timer.Update();
        }

        void OnDestroy() {
            // Removing a newly created delegate works because delegate equality compares the
            // target and the method.
            m_Timer.m_OnDone -= new Timer.OnDone(OnTimerDone);
            m_Timer.m_OnUpdate -= new Timer.OnUpdate(OnTimerUpdate);
        }

        public void OnAwake() {
            for (int i = 0; i != m_BarSprites.Length; i++) {
                if (m_BarSprites[i] != null) {
                    var extent = m_BarSprites[i].MeshRenderer.bounds.extents.x;
                    // m_BarData is shared, so after this loop every sprite carries the edges of
                    // the last non-null sprite.
                    m_BarData.g = m_BarSprites[i].transform.position.x - extent;
                    m_BarData.b = m_BarSprites[i].transform.position.x + extent;

                    UpdateBarRatio(0);
                }
            }

            m_Timer.m_OnDone += new Timer.OnDone(OnTimerDone);
            m_Timer.m_OnUpdate += new Timer.OnUpdate(OnTimerUpdate);
        }

        public void OnStart() {
        }

        public void OnUpdate() {
        }

        public void OnLateUpdate() {
            m_Timer.Update();
        }

        public void OnFixedUpdate() {
        }

        public void OnLateFixedUpdate() {
        }

        public void OnPhysicsUpdate() {
        }

        public void OnLatePhysicsUpdate() {
        }

        public void SetFill(float fillRatio, bool immediate = false) {
            if (!immediate) {
                // Starting from m_CurrentRatio lets a new fill continue from wherever a running
                // one is. Only timer updates change m_CurrentRatio, so an immediate fill is not
                // used as the start of a later animated one.
                m_StartRatio = m_CurrentRatio;
                m_TargetRatio = fillRatio;
                m_Timer.Start(m_FillTime);
            }
            else {
                UpdateBarRatio(fillRatio);
            }
        }

        public void OnMultiplierChanged(float ratio) {
            m_GlowSprite.Alpha = m_GlowRange.Lerp(ratio);
        }

        public void PlayMultiplierGainedAnimation() {
            m_MultiplierUpParticles.Play();
        }

        private void ChangeParticleSystemColor(ParticleSystem particleSystem, Color color) {
            var mainParticle = particleSystem.main;
            var gradient = particleSystem.main.startColor;
            var mainColor = color;
            mainColor.a = gradient.color.a;
            gradient.color = mainColor;

            mainParticle.startColor = gradient;
        }

        private void UpdateBarRatio(float ratio) {
            for (int i = 0; i != m_BarSprites.Length; i++) {
                m_BarData.r = ratio;
                // Alpha is copied per sprite, so only the packed channels change.
                m_BarData.a = m_BarSprites[i].color.a;
                m_BarSprites[i].color = m_BarData;
            }
        }

        private void OnTimerUpdate() {
            m_CurrentRatio = Mathf.Lerp(m_StartRatio, m_TargetRatio, m_Timer.Ratio);

            UpdateBarRatio(m_CurrentRatio);
        }

        private void OnTimerDone() {
            // Writes the exact target, so the bar does not stop on the last eased step.
            UpdateBarRatio(m_TargetRatio);
        }
    }
}
