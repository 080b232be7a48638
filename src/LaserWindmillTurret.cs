/*
 * Drives a turret whose rotation base spins at a set speed and whose lasers can be switched on and
 * resized from entity data. SaveLocalData writes the four tunables into the entity's data under
 * fixed keys, and CheckForLocalData reads them back. OnDataLoaded applies them: it fixes the spin
 * direction, enables the first N lasers and then stretches the active ones. Extra visibility
 * updaters share a counter with the turret's own visibility, so the base turret is told it is
 * invisible only when that count drops to zero or below.
 */
using System.Collections.Generic;
using UnityEngine;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.Common;

public class LaserWindmillTurret : BaseTurret
{
    public const string WINDMILL_ROTATION_SPEED = "WINDMILL_ROTATION";
    public const string WINDMILL_CLOCKWISE = "WINDMILL_CLOCKWISE";

    public const string LASER_ACTIVE_COUNT = "LASER_ACTIVE_COUNT";
    public const string LASER_LENGTH = "LASER_LENGTH";

    /// <summary>
    /// These bounds only drive the inspector Range sliders; values read from data in
    /// CheckForLocalData are not clamped to them.
    /// </summary>
    private const int MIN_LASER = 0;
    private const int MAX_LASER = 4;
    private const float MIN_LASER_LENGTH = 0.25f;
    private const float MAX_LASER_LENGTH = 3f;

    [Header("Rotation Properties")]
    [Space]
    [SerializeField]
    private float m_RotationSpeed = 50f;
    [SerializeField]
    private GameObject m_RotationBase;
    [SerializeField]
    private bool m_Clockwise = true;

    [Header("Laser Properties")]
    [Space]
    [SerializeField]
    private List<GameObject> m_Lasers;
    [Range(MIN_LASER, MAX_LASER)]
    [SerializeField]
    private int m_AmountOfLasersActive = 4;
    [Range(MIN_LASER_LENGTH, MAX_LASER_LENGTH)]
    [SerializeField]
    private float m_LengthOfLasers = 1f;

    [Space]
    [SerializeField]
    private VisibilityUpdater[] m_ExtraVisibilityUpdaters;

    private int m_VisiblityCount;
    private Vector3 m_CurrentRotation;
    /// <summary>
    /// Multiplier on the accumulated angle: -1 when m_Clockwise is set and 1 otherwise, assigned in
    /// OnDataLoaded.
    /// </summary>
    private int m_Sign = 1;

    protected override void Awake()
    {
        base.Awake();

        // Each subscription here has a matching -= in OnDestroy over the same array.
        for (int i = 0; i < m_ExtraVisibilityUpdaters.Length; i++)
        {
            m_ExtraVisibilityUpdaters[i].BecameVisible += BecameVisible;
            m_ExtraVisibilityUpdaters[i].BecameInvisible += BecameInvisible;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        for (int i = 0; i < m_ExtraVisibilityUpdaters.Length; i++)
        {
            m_ExtraVisibilityUpdaters[i].BecameVisible -= BecameVisible;
            m_ExtraVisibilityUpdaters[i].BecameInvisible -= BecameInvisible;
        }
    }

    public override void OnPhysicsUpdate()
    {
        base.OnPhysicsUpdate();

        // The angle accumulates at m_RotationSpeed degrees per second and is applied as an
        // absolute local z rotation each step; for example, speed 50 over 0.1 s adds 5 degrees.
        m_CurrentRotation.z += m_RotationSpeed * Time.deltaTime;
        
        m_RotationBase.transform.localRotation = Quaternion.Euler(0f, 0f, m_CurrentRotation.z * m_Sign);
    }

    /// <summary>
    /// Unity calls OnValidate in the editor when inspector values change, so edits are written
    /// straight into the entity data.
    /// </summary>
    private void OnValidate()
    {
        SaveLocalData();
    }

    public override void Init()
    {
        base.Init();

        m_RotationBase.transform.localEulerAngles = Vector3.zero;
        m_CurrentRotation.z = 0f;
        m_VisiblityCount = 0;
        // Calls the base handler directly rather than this class's override, so the visibility
        // counter stays at zero.
        base.BecameVisible();
    }

    public void CheckForLocalData(GameEntityData data)
    {
        object returnVal = data[WINDMILL_ROTATION_SPEED];

        if (returnVal != null)
        {
            // Unlike the other three keys, this one is cast without a type check.
            m_RotationSpeed = (float)returnVal;
        }

        returnVal = data[WINDMILL_CLOCKWISE];

        if (returnVal != null && returnVal is bool)
        {
            m_Clockwise = (bool)returnVal;
        }

        returnVal = data[LASER_ACTIVE_COUNT];

        if (returnVal != null && returnVal is int)
        {
            m_AmountOfLasersActive = (int)returnVal;
        }

        returnVal = data[LASER_LENGTH];

        if (returnVal != null && returnVal is float)
        {
            m_LengthOfLasers = (float)returnVal;
        }
    }

    public void SaveLocalData()
    {
        if (m_GameEntity.Data[WINDMILL_ROTATION_SPEED] != null)
        {
            m_GameEntity.Data.Remove(WINDMILL_ROTATION_SPEED);
        }

        if (m_GameEntity.Data[WINDMILL_CLOCKWISE] != null)
        {
            m_GameEntity.Data.Remove(WINDMILL_CLOCKWISE);
        }

        if (m_GameEntity.Data[LASER_ACTIVE_COUNT] != null)
        {
            m_GameEntity.Data.Remove(LASER_ACTIVE_COUNT);
        }

        if (m_GameEntity.Data[LASER_LENGTH] != null)
        {
            m_GameEntity.Data.Remove(LASER_LENGTH);
        }
        
        // Values are stored boxed as float, bool, int and float, matching the type checks in
        // CheckForLocalData.
        m_GameEntity.Data[WINDMILL_ROTATION_SPEED] = m_RotationSpeed;
        m_GameEntity.Data[WINDMILL_CLOCKWISE] = m_Clockwise;
        m_GameEntity.Data[LASER_ACTIVE_COUNT] = m_AmountOfLasersActive;
        m_GameEntity.Data[LASER_LENGTH] = m_LengthOfLasers;
    }

    public override void OnDataLoaded(GameEntityData data)
    {
        CheckForLocalData(data);

        m_Sign = m_Clockwise ? -1 : 1;

        // UpdateActiveLaserCount must run first because ScaleLasers skips inactive lasers.
        UpdateActiveLaserCount();
        ScaleLasers();
    }

    protected override void BecameVisible()
    {
        base.BecameVisible();

        m_VisiblityCount++;
    }

    protected override void BecameInvisible()
    {
        // Each visible event adds one and each invisible event subtracts one, so with two sources
        // visible the turret stays visible until both report invisible.
        m_VisiblityCount--;

        if (m_VisiblityCount <= 0)
        {
            base.BecameInvisible();
        }
    }

    private void ScaleLasers()
    {
        for (int i = 0; i < m_Lasers.Count; i++)
        {
            if (m_Lasers[i].activeSelf)
            {
                // Laser length is applied as x scale only.
                m_Lasers[i].transform.localScale = new Vector3(m_LengthOfLasers, 1f, 1f);
            }
        }
    }

    private void UpdateActiveLaserCount()
    {
        for (int i = 0; i < m_Lasers.Count; i++)
        {
            // Lasers are enabled in list order: with m_AmountOfLasersActive 2 and four lasers,
            // indices 0 and 1 are on and 2 and 3 are off; a count above the list size enables all
            // of them.
            if (i < m_AmountOfLasersActive)
            {
                m_Lasers[i].gameObject.SetActive(true);
            }
            else
            {
                m_Lasers[i].gameObject.SetActive(false);
            }
        }
    }
}
