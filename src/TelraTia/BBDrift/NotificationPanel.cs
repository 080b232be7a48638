/*
 * Shows queued notifications one at a time by sliding the panel in and back out. Update dequeues
 * only when no panel is showing and time is not paused; ShowPanel sets the icon and title and
 * starts the slide, PanelShown plays the sound and schedules the return, and PanelHidden clears
 * the flag that lets the next one through.
 */
using System.Collections.Generic;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.WorldWideEvents;
using DG.Tweening;
using UnityEngine;

namespace TelraTia.BBDrift {
  public class NotificationPanel : MonoBehaviour {
    private const float INTRO_ANIMATION_TIME = 0.45f;
    private const float OUTRO_ANIMATION_TIME = 0.45f;
    private const float PANEL_SHOW_TIME = 0.9f;
    [SerializeField]
    protected BoundedText m_TitleText;
    [SerializeField]
    protected float m_PanelWidth;
    [SerializeField]
    protected GameObject m_MissionIconParent;
    [SerializeField]
    protected MeshFilter m_MissionIconMeshFilter;
    [SerializeField]
    protected EventIcon m_EventIcon;
    [SerializeField]
    protected AudioClip m_OnShownSFX;
    [SerializeField]
    protected InGameRenderTexture m_IconRender;

    protected bool m_PanelIsShowing;
    protected Queue<INotifiable> m_NotificationsToShow = new Queue<INotifiable>();

    protected virtual float PanelWidth { get { return m_PanelWidth; } }

    public void AddNotification(INotifiable notification) {
      m_NotificationsToShow.Enqueue (notification);
    }

    protected virtual void Update() {
      if (Time.timeScale == 0f)
        return;

      if (m_NotificationsToShow.Count > 0 && !m_PanelIsShowing) {
        Dequeue();
      }
    }

    protected virtual void Dequeue() {
      INotifiable note = m_NotificationsToShow.Dequeue();

      // A null entry is discarded without setting the flag, so the next one can show on the
      // following frame.
      if(note != null) {
        ShowPanel(note);
      }
    }

    protected virtual void ShowPanel(INotifiable notification) {
      m_PanelIsShowing = true;

      if (!string.IsNullOrEmpty(notification.AtlasName)) {
        m_EventIcon.gameObject.SetActive(false);
        // Only indices 0 to 2 have a mission icon; 0 maps to eIconType value 1, 2 to value 3.
        if (notification.Index < 0 || notification.Index >= 3) {
          m_MissionIconParent.SetActive(false);
        } else {
          m_MissionIconParent.SetActive(true);
                    var iconType = (InGameRenderTexture.eIconType)(notification.Index + 1);
                    m_MissionIconMeshFilter.mesh.uv = m_IconRender.GetIconUV(iconType);
        }
      } else {
        m_MissionIconParent.SetActive(false);
        m_EventIcon.gameObject.SetActive(true);
        m_EventIcon.SetCurrentEvent();
      }

      m_TitleText.UpdateText(notification.Title);

      // Slide in to -PanelWidth over 0.45 s; a full cycle lasts 0.45 + 0.9 hold + 0.45 = 1.8 s.
      transform
        .DOLocalMoveX(-PanelWidth, INTRO_ANIMATION_TIME)
        .SetEase(Ease.OutBack)
        .OnComplete(PanelShown);
    }

    protected virtual void PanelShown() {
      transform
        .DOLocalMoveX(0.0f, INTRO_ANIMATION_TIME)
        .SetEase(Ease.InBack)
        .SetDelay(PANEL_SHOW_TIME)
        .OnComplete(PanelHidden);
      // The exit slide starts after PANEL_SHOW_TIME, so the sound plays as the panel arrives.
      if (m_OnShownSFX != null) {
        AudioManager.Instance.PlaySFXClamped(m_OnShownSFX);
      }
    }

    protected virtual void PanelHidden() {
      m_PanelIsShowing = false;
    }
  }
}
