/*
 * Runs a one-time practice sequence in which the player dodges a mortar shell and then steers it
 * back into the mortar, as a small state machine driven from Update. Initialize loads the saved
 * attempt count and defeat flag and decides whether a practice shot is due. PracticeShotLocked
 * then starts the sequence with a locked shot. Each state has a Set method that enters it and an
 * Update method that waits for the condition to leave it, moving through dodge, post-dodge, guide,
 * hit and outro before PracticeDone restores pausing, finger steering, movement limits and normal
 * time scale. Awake must run before Initialize, and Initialize before PracticeShotLocked, because
 * the states use the car, mortar and services stored there.
 */
using System;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameScene.Cameras;
using TelraTia.Extensions;
using UnityEngine;

namespace TelraTia.BBDrift.Enemy
{
    public class MortarOnboardingController : MonoBehaviour
    {
        #region Defaults
        private static class Defaults {
            public const int    NUM_MORTAR_ATTEMPTS = 0;
            public const bool   HAS_DEFEATED_MORTAR = false;
        }
        #endregion

        #region SaveKeys
        private static class SaveKeys {
            public const string NUM_MORTAR_ATTEMPTS = "NUM_MORTAR_ATTEMPTS";
            public const string HAS_DEFEATED_MORTAR = "HAS_DEFEATED_MORTAR";
        }
        #endregion

        #region Enums
        public enum eOnboardingState {
            DODGE_SHOT
           ,POST_DODGE
           ,GUIDE_MORTAR
           ,HIT_MORTAR
           ,OUTRO
           ,NONE
        }

        public enum eMoveDirection {
            LEFT,
            RIGHT
        }
        #endregion

        /// <summary>
        /// Attempt count at which the practice shot is offered again, as long as the mortar is
        /// still undefeated; see Initialize.
        /// </summary>
        private const int    NUM_ATTEMPTS_TO_RESHOW_PRACTICE = 3;
        /// <summary>
        /// Horizontal world distance between the car and the captured aim point that counts as a
        /// dodge; SetDodgeState also uses it to decide how the move direction is chosen.
        /// </summary>
        private const float  DODGE_DISTANCE = 3.35f;
        private const float  HIT_MORTAR_DISTANCE_RATIO = 0.9f;
        private const float  HIT_MORTAR_BUFFER_DISTANCE = 0.5f;
        private const float  HIT_MORTAR_OUTRO_DISTANCE = 2.5f;

        private const float  SLOW_TIMESCALE = 0.25f;
        private const float  SUPER_SLOW_TIMESCALE = 0.1f;
        private const float  TIMESCALE_LERP_TIME = 0.4f;

        private const float  UNSCALED_HINT_DURATION = 0.5f;

        private static string HINT_LAYER = "UI";
        private static readonly Vector3 HINT_START = new Vector3(0f, 75, -60);
        private static readonly Vector3 HINT_MOVE_OFFSET = new Vector3(200f, 0, 0);
        private static readonly Vector3 HINT_HIDDEN_OFFSET = new Vector3(2000f, 0, 0);

        [SerializeField]
        private Vignette m_Vignette;
        [SerializeField]
        private Hints.HandHint m_Hint;

        private bool m_DoPracticeShot;
        private int m_NumMortarAttempts;
        private bool m_HasDefeatedMortar;
        /// <summary>
        /// NONE is the idle state: Update runs no state logic for it and skips the early-end check.
        /// </summary>
        private eOnboardingState m_OnboardingState = eOnboardingState.NONE;
        private GameScene.PlayerCar m_PlayerCar;
        private EnemyMortar m_EnemyMortar;
        private MortarShot m_PracticeShot;
        private Action<MortarShot> m_OnDodged;
        /// <summary>
        /// Aim point captured when the dodge and post-dodge states begin and never refreshed
        /// afterwards, so the guide and hit checks compare the moving mortar and car against this
        /// fixed snapshot.
        /// </summary>
        private Vector2 m_ShotPosition;
        /// <summary>
        /// Car viewport position from the previous frame, rewritten at the end of each Update.
        /// </summary>
        private Vector2? m_LastViewportPosition;
        private eMoveDirection m_MoveDirection;
        /// <summary>
        /// Held only in memory and never saved, so once a practice finishes on this instance,
        /// Initialize stops offering it.
        /// </summary>
        private bool m_HasCompletedPracticeThisLoop;

        private GameScene.Cameras.CamerasController m_CamerasController;
        private GameScene.PauseController m_PauseController;

        public bool DoPracticeShot { get { return m_DoPracticeShot; } }

        /// <summary>
        /// The setter writes the value to the save system immediately; Initialize assigns the field
        /// directly without saving.
        /// </summary>
        public int NumMortarAttemps {
            get { return m_NumMortarAttempts; }
            set {
                m_NumMortarAttempts = value;
                SaveManager.Instance.Save(SaveKeys.NUM_MORTAR_ATTEMPTS, m_NumMortarAttempts);
            }
        }

        public bool HasDefeatedMortar {
            get { return m_HasDefeatedMortar; }
            set {
                m_HasDefeatedMortar = value;
                SaveManager.Instance.Save(SaveKeys.HAS_DEFEATED_MORTAR, m_HasDefeatedMortar);
            }
        }

        private Vector2? CurrentViewportPosition { get { return m_PlayerCar.MovementController.CurrentViewportPosition; } }

        private void Update()
        {
            switch (m_OnboardingState) {
                case eOnboardingState.DODGE_SHOT:
                    UpdateDodgeState();
                    break;
                case eOnboardingState.POST_DODGE:
                    UpdatePostDodgeState();
                    break;
                case eOnboardingState.GUIDE_MORTAR:
                    UpdateGuideMortarState();
                    break;
                case eOnboardingState.HIT_MORTAR:
                    UpdateHitMortarState();
                    break;
                case eOnboardingState.OUTRO:
                    OutroState();
                    break;
            }
            
            // In any active state other than the dodge, practice ends early once the mortar has
            // moved more than HIT_MORTAR_OUTRO_DISTANCE past the captured aim point along y. This
            // also ends a guide step the player never lines up.
            if (m_OnboardingState != eOnboardingState.NONE && m_OnboardingState != eOnboardingState.DODGE_SHOT) {
                if (m_ShotPosition.y < m_EnemyMortar.transform.position.y - HIT_MORTAR_OUTRO_DISTANCE) {
                    PracticeDone();
                }
            }
            
            // Update can run before Initialize has assigned the car, hence the null check.
            if (m_PlayerCar != null) {
                m_LastViewportPosition = CurrentViewportPosition;
            }
        }

        private void Awake()
        {
            m_CamerasController = Common.InGameServiceLocator.Instance.GetService<GameScene.Cameras.CamerasController>();
            m_PauseController = Common.InGameServiceLocator.Instance.GetService<GameScene.PauseController>();
        }

        public void Initialize(GameScene.PlayerCar car, EnemyMortar mortar)
        {
            m_PlayerCar = car;
            m_EnemyMortar = mortar;

            m_NumMortarAttempts = SaveManager.Instance.Load(SaveKeys.NUM_MORTAR_ATTEMPTS, Defaults.NUM_MORTAR_ATTEMPTS);
            m_HasDefeatedMortar = SaveManager.Instance.Load(SaveKeys.HAS_DEFEATED_MORTAR, Defaults.HAS_DEFEATED_MORTAR);

            // Parks the hint far off screen until ShowHint plays a swipe.
            m_Hint.transform.position = HINT_HIDDEN_OFFSET;
            m_Hint.gameObject.ChangeLayersRecursively(HINT_LAYER);

            m_LastViewportPosition = CurrentViewportPosition;

            // Example: 0 attempts offers practice, 1 or 2 do not, and 3 or more offer it again
            // only while the mortar is undefeated. Once practice has completed on this instance,
            // it is never offered again.
            bool firstAttempt = m_NumMortarAttempts == 0;
            bool attemptsRemaining = m_NumMortarAttempts >= NUM_ATTEMPTS_TO_RESHOW_PRACTICE && !m_HasDefeatedMortar;
            m_DoPracticeShot = !m_HasCompletedPracticeThisLoop && (firstAttempt || attemptsRemaining);
        }

        /// <summary>
        /// Entry point for a locked practice shot; onDodged is invoked at most once, when the car
        /// has dodged.
        /// </summary>
        public void PracticeShotLocked(MortarShot shot, Action<MortarShot> onDodged = null)
        {
            m_PracticeShot = shot;
            m_OnDodged = onDodged;

            // Time stays slowed from here until PracticeDone, apart from the extra slowdown in the
            // outro.
            TimeScaler.Instance.SetTargetTimeScale(SLOW_TIMESCALE, TIMESCALE_LERP_TIME);

            SetDodgeState();
        }

        private void SetDodgeState()
        {
            m_OnboardingState = eOnboardingState.DODGE_SHOT;

            // Pausing stays disabled until PracticeDone turns it back on.
            m_PauseController.CanPause = false;

            m_ShotPosition = m_PracticeShot.AimPosition;
            float deltaPosition = Mathf.Abs(m_PlayerCar.transform.position.x - m_ShotPosition.x);
            // Example: a car at x 1 and an aim point at x 2 are within 3.35, so the aim point's
            // side decides, and x 2 ≥ 0 gives LEFT. A car at x -4 and an aim point at x 0 are
            // already 4 apart, so the car moves away from the aim point, here LEFT because the aim
            // point is to its right.
            if (deltaPosition < DODGE_DISTANCE) {
                m_MoveDirection = m_ShotPosition.x >= 0 ? eMoveDirection.LEFT : eMoveDirection.RIGHT;
            } else {
                m_MoveDirection = m_ShotPosition.x >= m_PlayerCar.transform.position.x ? eMoveDirection.LEFT : eMoveDirection.RIGHT;
            }

            SetRestrictedViewport();
            
            ShowHint();
        }

        private void UpdateDodgeState()
        {
            if (HasDodged()) {
                OnDodged();
            }
        }

        private void SetPostDodgeState()
        {
            m_OnboardingState = eOnboardingState.POST_DODGE;
            // Finger steering is off while the shell travels and is switched back on in
            // SetGuideMortarState.
            m_PlayerCar.MovementController.FollowFinger = false;
            
            // Retakes the snapshot after the dodge; all later checks use this value.
            m_ShotPosition = m_PracticeShot.AimPosition;
        }

        private void UpdatePostDodgeState()
        {
            // Distance along y from the mortar to the aim point. With FollowDistance 10, for
            // example, the guide step begins once this falls to 9 or less.
            float progress = m_ShotPosition.y - m_EnemyMortar.transform.position.y;
            if (progress <= (m_EnemyMortar.FollowDistance * HIT_MORTAR_DISTANCE_RATIO)) {
                SetGuideMortarState();
            }
        }

        private void SetGuideMortarState()
        {
            m_OnboardingState = eOnboardingState.GUIDE_MORTAR;
            m_PlayerCar.MovementController.FollowFinger = true;

            // The guide hint points opposite to the dodge, back toward the aim point's x.
            if (m_MoveDirection == eMoveDirection.LEFT) {
                m_MoveDirection = eMoveDirection.RIGHT;
            } else {
                m_MoveDirection = eMoveDirection.LEFT;
            }

            SetRestrictedViewport();
            ShowHint();
        }

        private void UpdateGuideMortarState()
        {
            if (WillHitMortar()) {
                SetHitMortarState();
            }
        }

        private void SetHitMortarState()
        {
            m_OnboardingState = eOnboardingState.HIT_MORTAR;
            m_Vignette.Show(false);
            // Marks practice as completed so Initialize on this instance stops offering it, and
            // clears the current flag.
            m_HasCompletedPracticeThisLoop = true;

            m_DoPracticeShot = false;
        }

        private void UpdateHitMortarState()
        {
            float progress = m_ShotPosition.y - m_EnemyMortar.transform.position.y;
            // The outro starts once the mortar is within 2.5 units of the aim point along y.
            if (progress <= HIT_MORTAR_OUTRO_DISTANCE) {
                SetOutroState();
            }
        }

        private void SetOutroState()
        {
            m_OnboardingState = eOnboardingState.OUTRO;
            TimeScaler.Instance.SetTargetTimeScale(SUPER_SLOW_TIMESCALE, TIMESCALE_LERP_TIME);
        }

        private void OutroState()
        {
            // The sign is reversed from the earlier states: the value becomes positive once the
            // mortar has passed the aim point, and practice ends beyond 2.5.
            float progress = m_EnemyMortar.transform.position.y - m_ShotPosition.y;
            if (progress > HIT_MORTAR_OUTRO_DISTANCE) {
                PracticeDone();
            }
        }

        private void PracticeDone()
        {
            m_OnboardingState = eOnboardingState.NONE;
            
            m_Vignette.Hide(!m_Vignette.IsShowing);

            m_PauseController.CanPause = true;
            m_PlayerCar.MovementController.FollowFinger = true;
            // All-zero limits clear the restriction set by SetRestrictedViewport.
            m_PlayerCar.MovementController.RestrictZoneAroundEdge(0f, 0f, 0f, 0f);
            
            TimeScaler.Instance.SetTargetTimeScale(1f, TIMESCALE_LERP_TIME);
        }
        
        /// <summary>
        /// Sets movement limits from the car's current viewport x. Example with the car at viewport
        /// x 0.3: LEFT passes 0.7, its distance to the right edge, as the second value; RIGHT
        /// passes 0.3, its distance to the left edge, as the first.
        /// </summary>
        private void SetRestrictedViewport()
        {
            if (m_MoveDirection == eMoveDirection.LEFT) {
                Vector2 playerViewportPos = CarUtilities.WorldToViewportPoint(CameraManager.Instance.MainCamera, m_CamerasController, m_PlayerCar.transform.position);
                m_PlayerCar.MovementController.RestrictZoneAroundEdge(0f, 1f - playerViewportPos.x, 0f, 0f);
            } else {
                Vector2 playerViewportPos = CarUtilities.WorldToViewportPoint(CameraManager.Instance.MainCamera, m_CamerasController, m_PlayerCar.transform.position);
                m_PlayerCar.MovementController.RestrictZoneAroundEdge(playerViewportPos.x, 0f, 0f, 0f);
            }
        }
        
        private bool HasDodged()
        {
            float deltaPosition = Mathf.Abs(m_PlayerCar.transform.position.x - m_ShotPosition.x);
            return deltaPosition > DODGE_DISTANCE;
        }
        
        /// <summary>
        /// SetPostDodgeState runs first, so the handler sees the post-dodge state and the fresh aim
        /// snapshot. The callback is cleared before the call so it fires only once per locked shot.
        /// </summary>
        private void OnDodged()
        {
            SetPostDodgeState();
            
            if (m_OnDodged != null) {
                Action<MortarShot> handler = m_OnDodged;
                m_OnDodged = null;
            
                handler(m_PracticeShot);
            }
        }

        private bool WillHitMortar()
        {
            float deltaPosition = Mathf.Abs(m_PlayerCar.transform.position.x - m_ShotPosition.x);
            // A gap of 0.5 or less from the captured aim point counts as lined up with the mortar.
            return deltaPosition <= HIT_MORTAR_BUFFER_DISTANCE;
        }

        private bool IsMovingInCorrectDirection()
        {
            if (CurrentViewportPosition.HasValue && m_LastViewportPosition.HasValue) {
                if (m_MoveDirection == eMoveDirection.LEFT) {
                    return CurrentViewportPosition.Value.x < m_LastViewportPosition.Value.x;
                }
                
                return CurrentViewportPosition.Value.x > m_LastViewportPosition.Value.x;
            }
            
            return false;
        }

        private void ShowHint()
        {
            // LEFT swipes 200 units toward negative x from HINT_START and RIGHT toward positive x,
            // both over UNSCALED_HINT_DURATION.
            if (m_MoveDirection == eMoveDirection.LEFT) {
                m_Hint.PlaySwipe(HINT_START, HINT_START - HINT_MOVE_OFFSET, UNSCALED_HINT_DURATION);
            } else {
                m_Hint.PlaySwipe(HINT_START, HINT_START + HINT_MOVE_OFFSET, UNSCALED_HINT_DURATION);
            }
        }
    }
}
