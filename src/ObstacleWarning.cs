/*
 * Shows a staged warning for an obstacle once the player car passes a trigger height. The first
 * Update with the car above m_TriggerArea starts the warning's opening animation. When the warning
 * animator reports that it ended, the closing animation is queued for the next Update and the line
 * animation starts; when closing ends, the corner arrows appear and the sequence stops. While the
 * sequence plays, the physics updater moves the warning and the line up at the car's vertical
 * speed, and disabling resets the sequence and unregisters from the physics updater.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelraTia.BudgeAnimations;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.ExecutionOrder;

public class ObstacleWarning : SubjectObserver, IPhysicsUpdate
{
  private const string WARNING_START = "Opening";
  private const string WARNING_END = "Closing";
  private const string LINE_START = "Play";
  private const string ARROW_START = "BounceOnce";

  [SerializeField]
  private GameObject m_ArrowSquare;
  [SerializeField]
  private GameObject m_Line;
  [SerializeField]
  private GameObject m_Warning;

  [Header("Animator")]
  [SerializeField]
  private BudgeAnimator m_ArrowsAnimator;
  [SerializeField]
  private BudgeAnimator m_LineAnimator;
  [SerializeField]
  private BudgeAnimator m_WarningAnimator;

  [Header("Anchors")]
  [SerializeField]
  private Transform m_LineAnchor;
  [SerializeField]
  private Transform m_WarningAnchor;
  [SerializeField]
  private Transform m_TriggerArea;

  [Header("Corner Arrows")]
  [SerializeField]
  private bool m_PlaceArrowsAroundCollider;
  [SerializeField]
  private Collider2D m_ObjectCollider;
  [SerializeField]
  private float m_ArrowsOffset;
  [Tooltip("Clockwise starting with topleft")]
  [SerializeField]
  private List<Transform> m_ArrowsCorner;

  private PlayerCar m_PlayerCar;
  private Vector3 m_ColliderDifference;
  /// <summary>
  /// STOPPED until triggered, PLAYING through the warning animations, ENDED once the arrows show;
  /// only Reset in OnDisable returns it to STOPPED, so the warning runs once per enable.
  /// </summary>
  private WarningState m_State = WarningState.STOPPED;
  /// <summary>
  /// Animation to start on the warning animator at the next Update; empty means none is pending.
  /// </summary>
  private string m_NextAnimationName = string.Empty;

  private PhysicsUpdateController m_PhysicsUpdater;
  /// <summary>
  /// Prevents registering twice with the physics updater and tells OnDestroy whether an unregister
  /// is still owed.
  /// </summary>
  private bool m_PhysicsRegistered;

	private void Awake()
	{
		m_PhysicsUpdater = InGameServiceLocator.Instance.GetService<PhysicsUpdateController>();
	}

  protected override void OnDestroy()
  {
    base.OnDestroy();

    if (m_PhysicsUpdater != null && m_PhysicsRegistered)
    {
      m_PhysicsUpdater.UnregisterBehaviour(this);
    }
  }
  // Use this for initialization
  protected override void Start()
  {
    base.Start();
    m_PlayerCar = InGameServiceLocator.Instance.GetService<PlayerCar>();
    
    if (m_PlaceArrowsAroundCollider && m_ObjectCollider != null)
    {
      m_ColliderDifference = m_ObjectCollider.bounds.max - m_ObjectCollider.bounds.min;
      // Corners follow the tooltip order (top-left, top-right, bottom-right, bottom-left), each
      // pushed out diagonally by m_ArrowsOffset and keeping its own z. With bounds min (0,0), max
      // (2,4) and offset 0.5, they land at (-0.5,4.5), (2.5,4.5), (2.5,-0.5) and (-0.5,-0.5).
      // m_ArrowsCorner needs at least four entries.
      m_ArrowsCorner[0].position = new Vector3(m_ObjectCollider.bounds.min.x - m_ArrowsOffset, m_ObjectCollider.bounds.min.y + m_ColliderDifference.y + m_ArrowsOffset, m_ArrowsCorner[0].position.z);
      m_ArrowsCorner[1].position = new Vector3(m_ObjectCollider.bounds.max.x + m_ArrowsOffset, m_ObjectCollider.bounds.max.y + m_ArrowsOffset, m_ArrowsCorner[1].position.z);
      m_ArrowsCorner[2].position = new Vector3(m_ObjectCollider.bounds.min.x + m_ColliderDifference.x + m_ArrowsOffset, m_ObjectCollider.bounds.min.y - m_ArrowsOffset, m_ArrowsCorner[2].position.z);
      m_ArrowsCorner[3].position = new Vector3(m_ObjectCollider.bounds.min.x - m_ArrowsOffset, m_ObjectCollider.bounds.min.y - m_ArrowsOffset, m_ArrowsCorner[3].position.z);
    }
  }

  public void OnEnable()
  {
    m_WarningAnimator.RegisterObserver(this);
    m_ArrowSquare.SetActive(false);

    if (!m_PhysicsRegistered)
    {
      m_PhysicsUpdater.RegisterBehaviour(this);
      m_PhysicsRegistered = true;
    }
  }

  public void OnDisable()
  {
    m_WarningAnimator.UnregisterObserver(this);
    Reset();

    if (m_PhysicsRegistered)
    {
      m_PhysicsUpdater.UnregisterBehaviour(this);
      m_PhysicsRegistered = false;
    }
  }
  // Update is called once per frame
  public void Update()
  {
    if (!string.IsNullOrEmpty(m_NextAnimationName))
    {
      PlayAnimation(m_WarningAnimator, m_NextAnimationName);
      m_NextAnimationName = string.Empty;
    }

    if (m_PlayerCar != null)
    {
      // Checked every frame, but ShowWarning only acts in STOPPED, so later frames above the
      // trigger do nothing.
      if (m_PlayerCar.transform.position.y > m_TriggerArea.position.y)
      {
        ShowWarning();
      }
    }
  }

  public void OnPhysicsUpdate()
  {
    if (m_State == WarningState.PLAYING && m_PlayerCar != null)
    {
      // Both objects move by the same upward step; at vertical speed 20 and a 0.02 s delta, each
      // moves 0.4 units.
      m_Warning.transform.position += Vector3.up * m_PlayerCar.VerticalSpeed * Time.deltaTime;
      m_Line.transform.position += Vector3.up * m_PlayerCar.VerticalSpeed * Time.deltaTime;
    }
  }

  public override void OnNotify(ISubject subject, object args)
  {
    base.OnNotify(subject, args);
    // Only m_WarningAnimator is registered in OnEnable, so only the warning's own animations
    // arrive here; args[1] of the notification carries the name of the ended animation.
    if (subject is BudgeAnimator)
    {
      sNotification notifData = (sNotification)args;
      if (notifData.Key == "ON_ANIMATION_ENDED")
      {
        string animatorName = (string)notifData.args[1];
        OnAnimationEnded(animatorName);
      }
    }
  }

  private void OnAnimationEnded(string animationName)
  {
    if (animationName.CompareTo(WARNING_START) == 0)
    {
      // Closing is deferred to the next Update instead of being started inside the notification.
      m_NextAnimationName = WARNING_END;
      ShowLine();
    }
    if (animationName.CompareTo(WARNING_END) == 0)
    {
      ShowArrows();
      m_State = WarningState.ENDED;
    }
  }

  private void PlayAnimation(BudgeAnimator animator, string animationName, float speedMultiplier = 1.0f)
  {
    Hashtable args = new Hashtable();
    // Speed scales with the car as max(VerticalSpeed / 15, 1) times the multiplier: speed 30 gives
    // 2, and anything up to 15 gives 1. The arrows pass 2, which doubles it. This needs
    // m_PlayerCar from Start.
    args.Add(BudgeAnimator.eAnimationParameters.SPEED, Mathf.Max(m_PlayerCar.VerticalSpeed / 15f, 1.0f) * speedMultiplier);
    args.Add(BudgeAnimator.eAnimationParameters.QUEUE, true);
    animator.Play(animationName, args);
  }

  private void ShowWarning()
  {
    if (m_State == WarningState.STOPPED)
    {
      m_State = WarningState.PLAYING;
      m_Warning.transform.position = m_WarningAnchor.position;
      PlayAnimation(m_WarningAnimator, WARNING_START);
    }
  }

  private void ShowLine()
  {
    m_Line.transform.position = m_LineAnchor.position;
    PlayAnimation(m_LineAnimator, LINE_START);
  }

  private void ShowArrows()
  {
    m_ArrowSquare.SetActive(true);
    PlayAnimation(m_ArrowsAnimator, ARROW_START,2.0f);
  }

  private void OnDrawGizmos()
  {
    Gizmos.DrawCube(m_TriggerArea.transform.position, Vector3.one);
    Gizmos.DrawLine(m_TriggerArea.transform.position, m_ObjectCollider.transform.position);
  }

  private void Reset()
  {
    m_ArrowSquare.SetActive(false);
    m_State = WarningState.STOPPED;
  }

  private enum WarningState
  {
    STOPPED,
    PLAYING,
    ENDED
  } 

}
