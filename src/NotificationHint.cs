/*
 * Badge that pops in with a brief overshoot, optionally shows a count, and hides itself once the
 * count drops below 1.
 */
using DG.Tweening;
using UnityEngine;

public class NotificationHint : MonoBehaviour {
  [SerializeField]
  protected TextMesh m_NumberText;
  [SerializeField]
  protected Vector3 m_ScaleHint = Vector3.one;
  [SerializeField]
  protected Vector3 m_PunchScale = new Vector3(0.2f, 0.2f, 1.0f);
  [SerializeField]
  protected float m_AnimationTime = 0.1f;
  private static readonly Vector3 MINIMIZE_SCALE = new Vector3(0.0f, 0.0f, 1.0f);

  public void ShowNotificationHint() {
    gameObject.SetActive(true);
    // Grows x and y by the punch amount, then settles back; with m_ScaleHint (1,1,1), punch
    // (0.2,0.2,1) and 0.1 s it reaches (1.2,1.2,1) and returns to (1,1,1) after 0.2 s total. z is
    // never punched.
    transform.DOScale(new Vector3(m_ScaleHint.x + m_PunchScale.x, m_ScaleHint.y + m_PunchScale.y, m_ScaleHint.z), m_AnimationTime)
             .OnComplete(() => {
              transform.DOScale(m_ScaleHint, m_AnimationTime);
             });
  }

  public void ShowNotificationHint(int number, bool numberAnimation = false) {
    gameObject.SetActive(true);
    transform.DOScale(new Vector3(m_ScaleHint.x + m_PunchScale.x, m_ScaleHint.y + m_PunchScale.y, m_ScaleHint.z), m_AnimationTime)
             .OnComplete(() => {
              transform.DOScale(m_ScaleHint, m_AnimationTime);
             });
    UpdateText(number, numberAnimation);
  }
  public void HideNotificationHint(bool immediate = false) {
    if (immediate) {
      // Immediate hiding leaves z at 1; the animated path tweens all axes to 0 before
      // deactivating.
      transform.localScale = MINIMIZE_SCALE;
      gameObject.SetActive(false);
    } else
      transform.DOScale(0f, m_AnimationTime).OnComplete(() => gameObject.SetActive(false));
  }

  public void UpdateText(int number, bool animation = true) {
    if (m_NumberText != null) {
    if (animation && gameObject.activeInHierarchy) {
      m_NumberText.transform.DOPunchScale(m_PunchScale, 0.1f, 1, 0f);
    }
      m_NumberText.text = number.ToString();
    }
    // A count of 0 or below starts the animated hide.
    if (number < 1) {
      HideNotificationHint(false);
    }
  }
}
