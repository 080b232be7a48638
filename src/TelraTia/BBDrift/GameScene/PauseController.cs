/*
 * Pauses and resumes gameplay by driving the time scale, sound effects, music and a pause menu.
 * Both actions are gated by a counted pause blocker and by a short lockout after the app regains
 * focus. A Pause request made while blocked only records its type and menu flag, and lifting the
 * last blocker through CanPause replays it. Resume hands off to the menu, and the actual unpausing
 * runs in OnPauseMenuClosed once the menu raises its OnResume event. A screen capture is taken
 * when the time scale reaches zero and released on Resume.
 */
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.FTUX;
using TelraTia.BBDrift.Score;
using TelraTia.MoreApps;
using System;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
/// <summary>
/// Controller for the pausing feature.
/// </summary>
public class PauseController : MonoBehaviour
{
  private const float GAME_SCENE_LERP_TIME = 0.25f;    // in seconds
  private const float FOCUS_CHANGE_RESUME_DISABLE_TIME = 0.5f;  // time that you can't resume from regaining focus (in seconds)

  public enum ePauseType
  {
    LOADING,
    GAME_SCENE,
    CONTINUE
  }

  [SerializeField]
  private PauseMenu m_PauseMenu = null;

  /// <summary>
  /// Pause type recorded when Pause is called while blocked; it is replayed when the last blocker
  /// is lifted.
  /// </summary>
  private ePauseType m_SavedPauseType = ePauseType.LOADING;

  private Action m_OnPaused;
  private Action m_OnResume;

  public Action OnPausingEnabled;

  protected bool m_CanPause = true;

  /// <summary>
  /// Number of outstanding CanPause = false requests; pausing is off while it is above zero.
  /// </summary>
  protected int m_PauseBlockerCount = 0;

  /// <summary>
  /// Lets Resume go through once when pausing gets blocked while already paused; Resume clears it.
  /// </summary>
  protected bool m_DisablePauseOnResume = false; // Stopgap fix for FTUX pausing

  /// <summary>
  /// Counts down in Update; Resume returns early while it is above zero.
  /// </summary>
  protected float m_TimeLeftUntilResumeEnabled = 0f;

  PostProcessEffect m_GameSceneCapture = null;

  public event Action OnPaused
  {
    add { m_OnPaused += value; }
    remove { m_OnPaused -= value; }
  }

  public event Action OnResume
  {
    add { m_OnResume += value; }
    remove { m_OnResume -= value; }
  }

  public bool IsPaused { get; private set; }

  public bool CanPause
  {
    get { return m_CanPause; }
    set
    {
      // Each false adds one blocker and each true removes one, floored at zero. For example false,
      // false, true leaves one blocker and pausing stays off; a second true reaches zero and turns
      // it back on.
      m_PauseBlockerCount += value ? -1 : 1;
      m_PauseBlockerCount = Mathf.Clamp(m_PauseBlockerCount, 0, int.MaxValue);

      if (!m_CanPause && value && m_PauseBlockerCount <= 0)
      {
        m_CanPause = value;
        // OnPausingEnabled fires once and is then cleared, so handlers must register again for the
        // next time pausing is re-enabled.
        if (OnPausingEnabled != null)
        {
          OnPausingEnabled();
          OnPausingEnabled = null;
        }

        // Pause sets IsPaused even when blocked, so a request recorded while blocked is carried
        // out now with its saved arguments.
        if (IsPaused)
        {
          Pause(m_SavedPauseType, m_SavedShowPauseMenu);
        }
      }
      else if (IsPaused && !value)
      {
        // Without this, blocking while already paused would leave Resume refusing to close the
        // menu.
        m_DisablePauseOnResume = true;
      }

      if (m_PauseBlockerCount > 0)
      {
        m_CanPause = false;
      }
    }
  }

  private void Update()
  {
    // Unscaled time keeps the lockout running while the time scale is zero. The first frame after
    // regaining focus or unpausing the app is skipped, so that frame's delta, which can span the
    // time away, does not use up the lockout.
    if (!m_SkipDeltatimeFrame)
    {
      m_TimeLeftUntilResumeEnabled -= Time.unscaledDeltaTime;
    }
    else
    {
      m_SkipDeltatimeFrame = false;
    }
  }

  private void OnApplicationFocus(bool focused)
  {
    if (focused)
    {
      m_SkipDeltatimeFrame = true;
      if (CanPause)
      {
        // Starts the lockout so a Resume within the next half second is ignored, then pauses with
        // the type the menu currently holds.
        m_TimeLeftUntilResumeEnabled = FOCUS_CHANGE_RESUME_DISABLE_TIME;
        Pause(m_PauseMenu.PauseType);
      }
    }
  }

  private bool m_SkipDeltatimeFrame = false;
  private void OnApplicationPause(bool pauseStatus)
  {
    if (pauseStatus == false)
    {
      m_SkipDeltatimeFrame = true;
    }
  }

  private void OnDestroy()
  {
    HideMoreApps();
  }

  private void Start()
  {
    m_GameSceneCapture = CameraManager.Instance.MainCamera.GetComponent<PostProcessEffect>();
  }

  /// <summary>
  /// Called to specifically pause the game extenrally for either specified as Loading Game or In-Game
  /// </summary>
  /// <param name="pauseType"></param>
  public void Pause(ePauseType pauseType, bool showPauseMenu = true)
  {
    // Set before the blocker check so CanPause can replay the request later.
    IsPaused = true;
    // Removing before adding keeps a single subscription however many times Pause runs.
    m_PauseMenu.OnResume -= OnPauseMenuClosed;
    m_PauseMenu.OnResume += OnPauseMenuClosed;

    // The menu receives -1 when loading has not finished and no score is read.
    float pointsToTransfer = -1;
    if (LoadingManager.Instance.FinishedLoading)
    {
      ScoreController scoreController = InGameServiceLocator.Instance.GetService<ScoreController>();
      pointsToTransfer = scoreController.RemainingScore * ConfigLoader.Instance.ScoreConfig.ScoreFactor;
    }

    if (!m_CanPause)
    {
      m_SavedPauseType = pauseType;
      m_SavedShowPauseMenu = showPauseMenu;
      return;
    }

    if(showPauseMenu)
    {
      ShowMoreApps(pauseType);
    }

    // Only in-game pauses ease the time scale down, over 0.25 s; other types stop it at once.
    float timeSpan = 0;
    if (pauseType == ePauseType.GAME_SCENE)
    {
      timeSpan = GAME_SCENE_LERP_TIME;
    }

    // OnTimeScalePaused takes the screen capture once the zero scale is reached. Audio focus
    // handling stays off while paused and is restored in OnPauseMenuClosed.
    TimeScaler.Instance.SetTargetTimeScale(0, timeSpan, true, OnTimeScalePaused);
    AudioManager.Instance.PauseAllSFX(true);
    AudioManager.Instance.PauseAllLoopingSFX();
    AudioManager.Instance.ShouldHandleFocusChange = false;

    if (showPauseMenu)
    {
      m_PauseMenu.Pause(pointsToTransfer, pauseType);
    }
    else
    {
      m_PauseMenu.HideImmediate();
    }

    if (m_OnPaused != null)
    {
      m_OnPaused();
    }
  }

  public void Resume()
  {
    // don't resume if we have a timer
    if (m_TimeLeftUntilResumeEnabled > 0f)
    {
      return;
    }

    // don't resume if we can't pause
    if ((m_CanPause == false) && (m_DisablePauseOnResume == false))
    {
      return;
    }

    HideMoreApps();

    // reset here in case the flag was set earlier this frame
    if (m_DisablePauseOnResume)
    {
      m_DisablePauseOnResume = false;
    }

    m_PauseMenu.Resume();
    m_GameSceneCapture.ReleaseCapture();
  }

  public void ShowIntroFromLoading()
  {
    m_PauseMenu.ShowIntroFromLoading();
  }

  public void ShowMoreApps(ePauseType pauseType = ePauseType.GAME_SCENE)
  {
    // The button appears only during an in-game pause, with the manager present and the feature
    // unlocked in FTUX.
    if (IsPaused && !MoreAppsManager.IsInstanceNull && pauseType == ePauseType.GAME_SCENE && FTUXManager.Instance.MoreAppsUnlocked)
    {
      MoreAppsManager.Instance.ShowMoreAppsButton("InGame", "Prefabs/MoreApps/MoreAppsButtonInGame", null);
    }
  }

  public void HideMoreApps()
  {
    if (!MoreAppsManager.IsInstanceNull)
    {
      MoreAppsManager.Instance.HideMoreAppsButtonImmediately(true);
    }
  }

  private void OnPauseMenuClosed()
  {
    IsPaused = false;
    // Time eases back to 1 over one second.
    TimeScaler.Instance.UnlockTimeScale();
    TimeScaler.Instance.SetTargetTimeScale(1f, 1f, false);
    AudioManager.Instance.PauseAllSFX(false);
    AudioManager.Instance.ResumeAllLoopingSFX();
    if (AudioManager.Instance.MusicPaused)
    {
      AudioManager.Instance.PlayMusic();
    }
    AudioManager.Instance.ShouldHandleFocusChange = true;

    if (m_OnResume != null)
    {
      m_OnResume();
    }
  }

  private bool m_SavedShowPauseMenu = true;
  private void OnTimeScalePaused()
  {
    m_GameSceneCapture.TakeCapture();
  }
}
}
