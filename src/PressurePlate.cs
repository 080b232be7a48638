/*
 * Runs a hold-to-activate plate: while something stays on the trigger the timer advances, and when
 * it is done every linked barrier wall is activated. Each frame, Update turns the remaining time
 * and any accumulated decay into a fill percentage that drives the bar shader and the colour split
 * of each linked wall's line. Leaving the plate either holds progress or, with decay on, lets it
 * drain until the next entry resumes the timer from the drained point. Linked walls and timing
 * settings are written by SaveLocalData and read back in OnDependenciesSpawned, which resolves
 * stored wall ids against the spawned entities.
 */
using System.Collections.Generic;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Common;
using UnityEngine;
using TelraTia.BBDrift.GameScene;

public class PressurePlate : GameEntityCollidable
{
    /// <summary>
    /// STOPPED after disable, STARTED while pressed or after an exit without decay, DECAYING after
    /// an exit with decay on, and FINISHED once the bar is full.
    /// </summary>
    private enum PlateState
    {
        STOPPED,
        STARTED,
        DECAYING,
        FINISHED
    }

    #region constants

    //bar fill shader
    private const string PRESSURE_PLATE_BAR_ALPHA_KEY = "_AlphaCutoff";
    private const string PRESSURE_PLATE_BAR_FADE_KEY = "_FadeRatio";
    private const float PRESSURE_PLATE_FADE_INITIAL = 0.025f;

    //pressure plate sprite flip
    private const string PRESSURE_PLATE_PRESSED = "PressurePlate_OFF";
    private const string PRESSURE_PLATE_UNPRESSED = "PressurePlate_ON";

    //data keys
    private const string LINKED_ACTIVATEABLE_KEY = "LINKED_ACTIVATE{0}";
    /// <summary>
    /// Precomputed key set passed to GetIterativeList in OnDependenciesSpawned together with the
    /// format string.
    /// </summary>
    private readonly static string[] LINKED_ACTIVATEABLE_KEYS = GameEntityData.GetIterativeKeys(LINKED_ACTIVATEABLE_KEY, LINKED_ACTIVATEABLE_NUM_KEYS);
    private const int LINKED_ACTIVATEABLE_NUM_KEYS = 4;
    private const string TIMER_HOLD_SECONDS = "TIMER_HOLD_SECONDS";
    private const string PROGRESS_DECAY_ACTIVE = "PROGRESS_DECAY_ACTIVE";
    private const string PROGRESS_DECAY_RATE = "PROGRESS_DECAY_RATE";

    #endregion

    #region variables

    [Space]
    [Header("Pressure Plate")]
    [SerializeField]
    private float m_TimeToHold = 1.5f;
    [SerializeField]
    private List<BarrierWall> m_ToActivate = new List<BarrierWall>();

    [SerializeField]
    private GameObject m_BarFillVisual;
    [SerializeField]
    private MeshRenderer m_BarFillRenderer;
    [SerializeField]
    private AlriLix m_PressurePlateSprite;

    [Space]
    [Header("Decay")]
    [SerializeField]
    private bool m_HasProgressDecay;
    [SerializeField]
    private float m_ProgressDecayRate = 1f;

    [Header("SFX")]
    [SerializeField]
    private AudioClip m_ActivatingSFX;

    private PlateState m_State;
    private BBDriftTimer m_Timer;
    /// <summary>
    /// Seconds of progress lost while DECAYING, scaled by m_ProgressDecayRate and folded back into
    /// the timer on the next entry.
    /// </summary>
    private float m_DecayTime;
    private float m_TimerPercentage;
    private Material m_OriginalBarFillMaterial;

    #endregion

    #region implemented methods

    public override CollisionMediator.eColliderType ColliderType()
    {
        return CollisionMediator.eColliderType.TRIGGER;
    }

    public void OnEnable()
    {
        // A fresh timer is built on each enable with the current hold time; OnDisable detaches
        // Activate and drops it.
        m_Timer = new BBDriftTimer(m_TimeToHold, true);
        m_Timer.m_OnDone += Activate;
    }

    public void OnDisable()
    {
        m_State = PlateState.STOPPED;
        m_BarFillVisual.SetActive(false);
        if (m_BarFillRenderer != null)
        {
            m_BarFillRenderer.material.SetFloat(PRESSURE_PLATE_BAR_FADE_KEY, PRESSURE_PLATE_FADE_INITIAL);
        }
        
        m_Timer.m_OnDone -= Activate;
        m_Timer = null;
    }

    public void OnValidate()
    {
        SaveLocalData();
    }

    public void Update()
    {
        if (m_HasProgressDecay && m_State == PlateState.DECAYING)
        {
            m_DecayTime += Time.deltaTime * m_ProgressDecayRate;
        }

        if (m_State != PlateState.FINISHED)
        {
            // Progress is elapsed timer time minus decay, over the hold time: with hold 1.5, 0.6 s
            // left and 0.3 s of decay, the bar is at (1.5 - 0.6 - 0.3) / 1.5 = 0.4.
            m_TimerPercentage = Mathf.Clamp01((m_TimeToHold - m_Timer.TimeLeft - m_DecayTime) / m_TimeToHold);

            if (m_BarFillRenderer != null)
            {
                m_BarFillRenderer.material.SetFloat(PRESSURE_PLATE_BAR_ALPHA_KEY, m_TimerPercentage);

                // FINISHED is set only inside the renderer check, which also zeroes the fade;
                // after that, neither the bar nor the wall colours are updated.
                if (Mathf.Approximately(m_TimerPercentage, 1f))
                {
                    m_BarFillRenderer.material.SetFloat(PRESSURE_PLATE_BAR_FADE_KEY, 0f);
                    m_State = PlateState.FINISHED;
                }
            }
            

            for (int i = 0; i < m_ToActivate.Count; i++)
            {
                // Each linked wall's line shows this percentage as its off-coloured share.
                m_ToActivate[i].UpdateLineColor(m_TimerPercentage);
            }
        }
    }

    #endregion

    protected override void Awake()
    {
        base.Awake();

        if (m_BarFillRenderer != null)
        {
            m_OriginalBarFillMaterial = m_BarFillRenderer.sharedMaterial;
        }
    }

    #region CollisionMediator.ICollisionHandler implemented methods

    public override void DoTriggerEnter(ICollisionHandler other)
    {
        m_PressurePlateSprite.SwitchSprite(PRESSURE_PLATE_PRESSED);
        m_BarFillVisual.SetActive(true);

        // Folds decay back into the timer so the bar does not jump. Continuing the example above,
        // the timer restarts with 0.6 + 0.3 = 0.9 s, and with decay reset the percentage is (1.5 -
        // 0.9) / 1.5 = 0.4 again.
        float timeToHold = Mathf.Clamp(m_Timer.TimeLeft + m_DecayTime, 0, m_TimeToHold);
        if (m_State != PlateState.FINISHED)
        {
            m_Timer.Start(timeToHold);
        }

        m_DecayTime = 0f;
        m_State = PlateState.STARTED;

        // The activating sound starts at the matching progress ratio, here 1 - 0.9 / 1.5 = 0.4.
        AudioManager.Instance.PlaySFXFromRatio(m_ActivatingSFX, 1f, 1f - (timeToHold / m_TimeToHold));
    }

    public override void DoTriggerStay(ICollisionHandler other)
    {
        base.DoTriggerStay(other);

        if (m_Timer != null)
        {
            // The timer is advanced only here, so it counts down only while something stays in the
            // trigger.
            m_Timer.Update();
        }
    }

    public override void DoTriggerExit(ICollisionHandler other)
    {
        base.DoTriggerExit(other);

        m_PressurePlateSprite.SwitchSprite(PRESSURE_PLATE_UNPRESSED);

        // Without decay, the state stays STARTED and the timer stops advancing, so progress is
        // kept.
        if (m_HasProgressDecay && m_State == PlateState.STARTED && (m_State != PlateState.FINISHED))
        {
            m_State = PlateState.DECAYING;
        }

        AudioManager.Instance.StopSFX(m_ActivatingSFX);
    }

    #endregion

    public override void OnDependenciesSpawned(List<GameEntity> entities)
    {
        base.OnDependenciesSpawned(entities);

        // Links are rebuilt from data on each spawn, and the serialized list is discarded.
        m_ToActivate.Clear();

        List<object> linkedIds = Data.GetIterativeList(LINKED_ACTIVATEABLE_KEYS, LINKED_ACTIVATEABLE_KEY, typeof(int));

        for (int i = 0; i < linkedIds.Count; i++)
        {
            int entityHashCode = (int)linkedIds[i];

            // Matches each stored id against an entity's Data.m_HashCode, accepting only
            // BarrierWall instances other than this plate; ids with no match are skipped.
            GameEntity activateable = entities.Find(x => x.Data.m_HashCode == entityHashCode && (x is BarrierWall && (x != this)));

            if (activateable != null)
            {
                m_ToActivate.Add(activateable as BarrierWall);
                // The wall is also recorded as a dependency, without duplicates.
                if (!m_EntityDependencies.Contains(activateable))
                {
                    m_EntityDependencies.Add(activateable);
                }
            }
        }

        object returnVal = Data[TIMER_HOLD_SECONDS];

        if (returnVal != null)
        {
            // Cast without a type check, unlike the two decay settings below.
            m_TimeToHold = (float)returnVal;
        }

        returnVal = Data[PROGRESS_DECAY_ACTIVE];

        if (returnVal != null && returnVal is bool)
        {
            m_HasProgressDecay = (bool)returnVal;
        }

        returnVal = Data[PROGRESS_DECAY_RATE];

        if (returnVal != null && returnVal is float)
        {
            m_ProgressDecayRate = (float)returnVal;
        }
    }

    public override void LoadTextureReferences()
    {
        base.LoadTextureReferences();

        if (m_BarFillRenderer != null && m_OriginalBarFillMaterial != null)
        {
            // In Unity, material returns this renderer's own instance, so the texture is copied
            // onto it from the shared material captured in Awake.
            m_BarFillRenderer.material.mainTexture = m_OriginalBarFillMaterial.mainTexture;
        }
    }

    #region Data

    private void Activate()
    {
        for (int i = 0; i < m_ToActivate.Count; i++)
        {
            // Subscribed to the timer's m_OnDone in OnEnable.
            m_ToActivate[i].Activate();
        }
    }

    private void SaveLocalData()
    {
        if (Data == null)
        {
            return;
        }

        int i = 0;

        while (true)
        {
            // Clears old link entries from index 0 up to the first missing one, then the current
            // walls are written under fresh indices.
            object returnVal = Data[(string.Format(LINKED_ACTIVATEABLE_KEY, i))];

            if (returnVal != null)
            {
                Data.Remove(string.Format(LINKED_ACTIVATEABLE_KEY, i));
            }
            else
            {
                break;
            }

            i++;
        }

        for (int j = 0; j < m_ToActivate.Count; j++)
        {
            // Each wall is stored by its GetHashCode() value.
            Data[(string.Format(LINKED_ACTIVATEABLE_KEY, j))] = m_ToActivate[j].GetHashCode();
        }

        if (Data[TIMER_HOLD_SECONDS] != null)
        {
            Data.Remove(TIMER_HOLD_SECONDS);
        }

        Data[TIMER_HOLD_SECONDS] = m_TimeToHold;

        if (Data[PROGRESS_DECAY_ACTIVE] != null)
        {
            Data.Remove(PROGRESS_DECAY_ACTIVE);
        }

        Data[PROGRESS_DECAY_ACTIVE] = m_HasProgressDecay;

        if (Data[PROGRESS_DECAY_RATE] != null)
        {
            Data.Remove(PROGRESS_DECAY_RATE);
        }

        Data[PROGRESS_DECAY_RATE] = m_ProgressDecayRate;
    }
    #endregion
}
