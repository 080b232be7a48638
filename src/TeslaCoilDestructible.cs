using System.Collections.Generic;
using UnityEngine;
using TelraTia.BBDrift;
using Common = TelraTia.BBDrift.Common;

public class TeslaCoilDestructible : Common.GameEntityDestructible
{
    #region Constants

    public const string LINKED_COIL_KEY = "LINKED_COIL{0}";
    private const int LINKED_COIL_NUM_KEYS = 4;

    private const string LIGHTNING_PREFAB_PATH = "Prefabs/GameEntities/RobotMode/TeslaCoilLightning";
    private const string LIGHTNING_PREFAB_ASSET_PATH = "Assets/BundleSources/bumblebee_resources/Prefabs/GameEntities/RobotMode/TeslaCoilLightning.prefab";

    private const int LIGHTNING_BULB_CLIP_START_ID = 0;

    #endregion

    #region SerializeFields

    [SerializeField] private Common.AlriLixSequencer m_LightningBulb;
    [SerializeField] private RandomRotate m_LightningBulbRotator;
    [SerializeField] private List<TeslaCoilDestructible> m_Coils = new List<TeslaCoilDestructible>();
    [SerializeField]private List<TeslaCoilLightning> m_Lightnings = new List<TeslaCoilLightning>();
    [SerializeField]private float m_RandomLightningTime = 0.5f;

    #endregion

    #region PrivateVariables

    private BBDriftTimer m_LightningTimer;

    #endregion

    public static readonly string[] LINKED_COIL_KEYS = Common.GameEntityData.GetIterativeKeys(LINKED_COIL_KEY, LINKED_COIL_NUM_KEYS);

    public void OnValidate()
    {
        if (Data == null) {
            return;
        }

        int count = 0;
        while (true)
        {
            if (Data[string.Format(LINKED_COIL_KEY, count)] != null) {
                Data.Remove(string.Format(LINKED_COIL_KEY, count));
            } else
            {
                break;
            }
            count++;
        }

        for (int i = 0; i < m_Coils.Count; i++)
        {
            Data[string.Format(LINKED_COIL_KEY, i)] = m_Coils[i].GetHashCode();
        }
    }

    protected override void Update()
    {
        base.Update();
        if (m_LightningTimer != null)
        {
            m_LightningTimer.Update();
        }
    }

    public override void OnDependenciesSpawned(List<Common.GameEntity> entities)
    {
        base.OnDependenciesSpawned(entities);
        m_Coils.Clear();
        List<object> coilHashcodes = Data.GetIterativeList(LINKED_COIL_KEYS, LINKED_COIL_KEY, typeof(int));
        for (int i = 0; i < coilHashcodes.Count; i++)
        {
            var entityHashCode = (int)coilHashcodes[i];
            Common.GameEntity spawnedEntity = entities.Find(x => x.Data.m_HashCode == entityHashCode && x is TeslaCoilDestructible && x != this);
            if (spawnedEntity != null)
            {
                m_Coils.Add(spawnedEntity as TeslaCoilDestructible);
                if (!m_EntityDependencies.Contains(spawnedEntity))
                {
                    m_EntityDependencies.Add(spawnedEntity);
                }
            }
        }

        for (int i = 0; i < m_Coils.Count;  i++)
        {
            CreateLightning(this, m_Coils[i]);
        }
    }

    public override void OnRemoved()
    {
        base.OnRemoved();
        if (m_LightningTimer != null)
        {
            m_LightningTimer.m_OnDone -= PlayLightningBulb;
            m_LightningTimer = null;
        }
        CoilDestroyed();
        m_Coils.Clear();
    }

    public void DestroyReferenceToLightning(TeslaCoilLightning lightning)
    {
        if (m_Lightnings.Contains(lightning))
        {
            m_Lightnings.Remove(lightning);
        }
    }

    protected override void InternalInit()
    {
        base.InternalInit();

        m_LightningBulb.gameObject.SetActive(false);
        m_LightningTimer = new BBDriftTimer(Random.value * m_RandomLightningTime, true);
        m_LightningTimer.m_OnDone += PlayLightningBulb;
        m_LightningTimer.Start();

        m_HealthComponent.OnHealthDepleted += CoilDestroyed;
    }

    private void CreateLightning(TeslaCoilDestructible c1, TeslaCoilDestructible c2)
    {

        //do not create if it already exist
        for (int i = 0; i < m_Lightnings.Count; i++)
        {
            if (m_Lightnings[i].CoilReferences.Contains(c1) && m_Lightnings[i].CoilReferences.Contains(c2))
            {
                return;
            }
        }
        for (int i = 0; i < c2.m_Lightnings.Count; i++)
        {
            if (c2.m_Lightnings[i].CoilReferences.Contains(c1) && c2.m_Lightnings[i].CoilReferences.Contains(c2))
            {
                return;
            }
        }

        Common.GameEntity entity = null;
    #if UNITY_EDITOR
       if (!BundleManager.ShouldTryToLoadBundles)
       {
           entity = Common.GameEntity.SpawnFromResources(LIGHTNING_PREFAB_ASSET_PATH);
       }
    #endif
       if (entity == null)
       {
           entity = Common.InGameServiceLocator.Instance.GetService<Common.RoadObjectPool>().GetEntity(LIGHTNING_PREFAB_PATH);
       }
       if (entity != null)
       {
            entity.Initialize(Colorizer);
            entity.transform.SetParent(transform);
            TeslaCoilLightning lightning = entity.GetComponent<TeslaCoilLightning>();
            lightning.AddReferenceToCoil(c1, c2);
            m_Lightnings.Add(lightning);
            c2.m_Lightnings.Add(lightning);
        }
        
    }

    private void CoilDestroyed()
    {
        if (m_Lightnings != null && m_Lightnings.Count > 0)
        {
            Common.InGameServiceLocator serviceLocator = Common.InGameServiceLocator.Instance;
            if (serviceLocator != null)
            {
                Common.RoadObjectPool pool = serviceLocator.GetService<Common.RoadObjectPool>();
                if (pool != null)
                {
                    for (int i = 0; i < m_Lightnings.Count; i++)
                    {
                        m_Lightnings[i].LightningDestroyBy(this);
                        #if UNITY_EDITOR
                        if (!BundleManager.ShouldTryToLoadBundles)
                        {
                            Destroy(m_Lightnings[i].gameObject);
                        } else
                        #endif
                        {
                            pool.ReleaseEntity(LIGHTNING_PREFAB_PATH, m_Lightnings[i]);
                        }
                    }
                }
            }
            m_Lightnings.Clear();
        }
        m_HealthComponent.OnHealthDepleted -= CoilDestroyed;
    }

    private void PlayLightningBulb()
    {
        m_LightningBulb.gameObject.SetActive(true);
        m_LightningBulb.PlayOnce(LightningAnimationCompleted);
        m_LightningBulbRotator.enabled = true;
    }

    private void LightningAnimationCompleted()
    {
        m_LightningBulbRotator.enabled = false;
        m_LightningBulb.gameObject.SetActive(false);
        m_LightningTimer.Start(Random.value * m_RandomLightningTime);


    }

}
