/*
 * Background of drifting prisms that recycle themselves. Awake spawns each prism at a random spot
 * across the GUI camera view and subscribes to its BecameInvisible, which respawns it at a fixed
 * height below with a new random style. Clear unsubscribes and tweens the inherited vertical
 * scroll speed up sharply. Restart respawns and resubscribes every prism and tweens the speed back
 * to the value captured in Awake.
 */
using System;
using UnityEngine;
using DG.Tweening;
using TelraTia.BBDrift.Scrolling;

namespace TelraTia.BBDrift.BossLeaderboard
{
    public class ScrollingPrismController : ScrollController
    {
        #region Constants

        /// <summary>
        /// Clear multiplies the current vertical speed by this; for example, 2 becomes 400 over 0.3
        /// seconds.
        /// </summary>
        private const float CLEAR_SPEED_MODIFIER = 200f;
        private const float CLEAR_SPEED_DURATION = 0.3f;
        private const float RESET_SPEED_DURATION = 0.6f;

        private static readonly Vector2 SCALE_RANGE = new Vector2(0.5f, 1f);
        private static readonly Vector2 ALPHA_RANGE = new Vector2(0.5f, 1f);
        private static readonly Vector2 SPEED_RANGE = new Vector2(0.9f, 1.1f);
        private static readonly Vector2 DEPTH_RANGE = new Vector2(-1f, 1f);

        #endregion Constants
        #region Fields

        [SerializeField]
        private ScrollingPrism[] m_Prisms;

        [Space]
        [SerializeField]
        private Vector2 m_DepthRange = DEPTH_RANGE;
        [SerializeField]
        private Vector2 m_ScaleRange = SCALE_RANGE;
        [SerializeField]
        private Vector2 m_AlphaRange = ALPHA_RANGE;
        [SerializeField]
        private Vector2 m_SpeedModifierRange = SPEED_RANGE;

        private Vector2 m_SpawnWidth;
        private Vector3 m_SpawnPosition;

        private Vector2 m_ScrollSpeedModifier;

        /// <summary>
        /// Negative means the respawn height has not been computed yet.
        /// </summary>
        private float m_SpawnOffset = -1f;
        private float m_InitialSpeed;

        #endregion Fields

        #region Unity Callbacks

        void Awake()
        {
            // Captured before any tween so Restart has a speed to return to.
            m_InitialSpeed = m_ScrollSpeed.y;
            InitializePrisms(true);
        }

        void OnDestroy()
        {
            ClearPrisms();
        }

        #endregion Unity Callbacks

        #region Public Methods

        [ContextMenu("Clear")]
        public void Clear()
        {
            // Prisms that leave view after this are no longer respawned.
            ClearPrisms();
            DOTween.To(UpdateSpeed, m_ScrollSpeed.y, m_ScrollSpeed.y * CLEAR_SPEED_MODIFIER, CLEAR_SPEED_DURATION).SetEase(Ease.InQuad);
        }

        public void Restart()
        {
            // Passing false places prisms at the respawn height rather than across the screen.
            InitializePrisms(false);
            DOTween.To(UpdateSpeed, m_ScrollSpeed.y, m_InitialSpeed, RESET_SPEED_DURATION).SetEase(Ease.OutQuad);
        }

        #endregion Public Methods

        #region Private Methods

        private void InitializePrisms(bool initialSpawn)
        {
            // initialize prisms
            if (m_Prisms != null)
            {
                for (int i = 0; i < m_Prisms.Length; i++)
                {
                    SpawnPrism(m_Prisms[i], initialSpawn);
                    m_Prisms[i].BecameInvisible += RespawnPrism;
                }
            }
        }

        private void ClearPrisms()
        {
            if (m_Prisms != null)
            {
                for (int i = 0; i < m_Prisms.Length; i++)
                {
                    m_Prisms[i].BecameInvisible -= RespawnPrism;
                }
            }
        }

        private void SpawnPrism(ScrollingPrism prism, bool initialSpawn = false)
        {
            // One random value drives depth, scale, alpha and speed together. With the default
            // ranges, 0.5 gives depth 0, scale 0.75, alpha 0.75 and speed modifier 1.0, while low
            // values give small, faint, slower prisms near depth -1.
            float interp = UnityEngine.Random.Range(0f, 1f);
            float depth = Mathf.Lerp(m_DepthRange.x, m_DepthRange.y, interp);
            float scale = Mathf.Lerp(m_ScaleRange.x, m_ScaleRange.y, interp);
            float alpha = Mathf.Lerp(m_AlphaRange.x, m_AlphaRange.y, interp);

            // The shared vector is overwritten on each spawn, and its z is then replaced by the
            // depth.
            m_SpawnPosition = initialSpawn ? GetInitialSpawnPosition() : GetRespawnPosition();
            m_SpawnPosition.z = depth;

            // Only y is set; x keeps its default of zero.
            m_ScrollSpeedModifier.y = Mathf.Lerp(m_SpeedModifierRange.x, m_SpeedModifierRange.y, interp);

            prism.Initialize(m_SpawnPosition, scale, alpha, m_ScrollSpeedModifier);
        }

        private void RespawnPrism(ScrollingPrism prism)
        {
            SpawnPrism(prism, false);
        }

        private Vector3 GetInitialSpawnPosition()
        {
            Vector3 position = Vector3.zero;

            // Without a GUI camera the prism spawns at the origin and the spawn width stays zero.
            if (CameraManager.Instance.GUICamera != null)
            {
                var height = 2f * CameraManager.Instance.GUICamera.orthographicSize;
                var width = height * CameraManager.Instance.GUICamera.aspect;

                m_SpawnWidth.x = -width / 2f;
                m_SpawnWidth.y = width / 2f;

                position.x = UnityEngine.Random.Range(m_SpawnWidth.x, m_SpawnWidth.y);
                // For example, orthographic size 5 and aspect 1.6 give height 10 and width 16, so
                // x falls in [-8, 8] and y in [-10, 5].
                position.y = UnityEngine.Random.Range(-height, height / 2f);
            }

            return position;
        }

        private Vector3 GetRespawnPosition()
        {
            // Recomputed while unset, or while no width has been recorded and a camera exists. The
            // y used is minus the full view height, for example -10 for size 5.
            if (m_SpawnOffset < 0f || (m_SpawnWidth == Vector2.zero && CameraManager.Instance.GUICamera != null))
            {
                var height = 2f * CameraManager.Instance.GUICamera.orthographicSize;
                m_SpawnOffset = -height;
            }

            Vector3 position = Vector3.zero;

            // Reuses the width recorded at the initial spawn; if none was recorded, x is 0.
            position.x = UnityEngine.Random.Range(m_SpawnWidth.x, m_SpawnWidth.y);
            position.y = m_SpawnOffset;

            return position;
        }

        /// <summary>
        /// Setter for the DOTween tweens; it writes only the inherited vertical speed.
        /// </summary>
        private void UpdateSpeed(float speed)
        {
            m_ScrollSpeed.y = speed;
        }

        #endregion Private Methods
    }
}
