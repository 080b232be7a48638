/*
 * Creates pools in RoadObjectPool for each asset the LoadingManager reports, once loading has
 * finished. Awake runs Init at once if loading is already done and otherwise subscribes it to
 * OnLoadingDone. Init copies all the asset name lists and then fills pools category by category.
 * Most categories use fixed sizes, projectiles can override theirs, and entity pools for segment
 * contents are sized from the largest count of each entity in any single segment.
 */
using System.Collections.Generic;
using UnityEngine;
using TelraTia.BBDrift.GameScene;

namespace TelraTia.BBDrift.Common
{
  public class ObjectPoolFiller : MonoBehaviour
  {
    /// <summary>
    /// Fixed pool sizes per category; only the projectile size can be replaced per prefab.
    /// </summary>
    private const int PROJECTILE_POOL_SIZE = 20;
    private const int HEALTH_BAR_POOL_SIZE = 10;
    private const int PICKUP_POOL_SIZE = 10;
    private const int ENEMY_CAR_POOL_SIZE = 1;
    private const int PARTICLE_SYSTEM_POOL_SIZE = 3;

    protected Segment[] m_SegmentLibrary;
    protected string[] m_ProjectileList;
    protected string[] m_HealthBarList;
    protected string[] m_PickupList;
    protected string[] m_EnemyCarList;
    protected string[] m_ParticleSystemList;

    protected string[] m_ExtraResourceGameEntity;
    protected string[] m_BossList;
    protected string[] m_TurretVisualList;

    [SerializeField]
    protected RoadObjectPool m_Pools;

    private LoadingManager m_LoadingManager;
    protected void Awake()
    {
      m_LoadingManager = SingletonComponent<LoadingManager>.Instance;
      if (m_LoadingManager.FinishedLoading == false)
      {
        m_LoadingManager.OnLoadingDone += Init;
      }
      else
      {
        Init();
      }
    }

    protected void Init()
    {
      // Every list is read before any Fill method runs, because each Fill method loops over one of
      // these arrays.
      m_SegmentLibrary = m_LoadingManager.GetSegmentLibrary();
      m_ProjectileList = m_LoadingManager.GetProjectileList();
      m_HealthBarList = m_LoadingManager.GetHealthBarList();
      m_PickupList = m_LoadingManager.GetPickupList();
      m_EnemyCarList = m_LoadingManager.GetEnemyCarList();
      m_ParticleSystemList = m_LoadingManager.GetParticleSystemList();

      m_ExtraResourceGameEntity = m_LoadingManager.GetExtraResourceGameEntities();
      m_BossList = m_LoadingManager.GetLoadedBossesList();
      m_TurretVisualList = m_LoadingManager.GetLoadedTurretList();

      FillExtraResourcesEntityPools();
      FillProjectilePools();
      FillHealthBarPools();
      FillPickupPools();
      FillEnemyCarPools();
      FillCommonParticleSystemPools();
      FillBossPools();
      FillTurretPools();
      FillPoolsWithSegmentData();
    }

    private void FillExtraResourcesEntityPools()
    {
      for (int i = 0; i < m_ExtraResourceGameEntity.Length; i++)
      {
        // Entries may be stored as a GameObject or as a GameEntity component; for a component, the
        // pool is built from its GameObject. Each extra resource entity gets one pooled instance.
        Object asset = m_LoadingManager.GetAsset(m_ExtraResourceGameEntity[i]);
        GameObject go = asset as GameObject;
        if (go == null && asset is GameEntity)
        {
          go = (asset as GameEntity).gameObject;
        }

        m_Pools.CreateEntityPool(m_ExtraResourceGameEntity[i], go, 1);
      }
    }

    private void FillProjectilePools()
    {
      for (int i = 0; i < m_ProjectileList.Length; i++)
      {
        GameObject go = m_LoadingManager.GetAsset(m_ProjectileList[i]) as GameObject;

        // Searches the prefab and its children; a ProjectileComponent found there supplies
        // RequiredPoolSize in place of the default 20.
        ProjectileComponent projComponent = go.GetComponentInChildren<ProjectileComponent>();
        int requiredPoolSize = PROJECTILE_POOL_SIZE;

        if (projComponent != null)
        {
          requiredPoolSize = projComponent.RequiredPoolSize;
        }

        m_Pools.CreateProjectilePool(m_ProjectileList[i], go, requiredPoolSize);
      }
    }

    private void FillHealthBarPools()
    {
      for (int i = 0; i < m_HealthBarList.Length; i++)
      {
        GameObject go = m_LoadingManager.GetAsset(m_HealthBarList[i]) as GameObject;
        int requiredPoolSize = HEALTH_BAR_POOL_SIZE;
        m_Pools.CreateHealthBarPool(m_HealthBarList[i], go, requiredPoolSize);
      }
    }

    private void FillPickupPools()
    {
      for (int i = 0; i < m_PickupList.Length; i++)
      {
        GameObject go = m_LoadingManager.GetAsset(m_PickupList[i]) as GameObject;
        int requiredPoolSize = PICKUP_POOL_SIZE;
        m_Pools.CreatePickupPool(m_PickupList[i], go, requiredPoolSize);
      }
    }

    private void FillEnemyCarPools()
    {
      for (int i = 0; i < m_EnemyCarList.Length; i++)
      {
        GameObject go = m_LoadingManager.GetAsset(m_EnemyCarList[i]) as GameObject;
        int requiredPoolSize = ENEMY_CAR_POOL_SIZE;
        m_Pools.CreateEnemyCarPool(m_EnemyCarList[i], go, requiredPoolSize);
      }
    }

    private void FillCommonParticleSystemPools()
    {
      for (int i = 0; i < m_ParticleSystemList.Length; i++)
      {
        GameObject go = m_LoadingManager.GetAsset(m_ParticleSystemList[i]) as GameObject;
        int requiredPoolSize = PARTICLE_SYSTEM_POOL_SIZE;
        m_Pools.CreateParticleSystemPool(m_ParticleSystemList[i], go, requiredPoolSize);
      }
    }

    /// <summary>
    /// Sizes each entity pool for the worst single segment rather than the total across segments:
    /// IDs are counted within one segment, and the maximum across segments is kept. Segments [x, x,
    /// y] and [x, y, y, y] give x = 2 and y = 3.
    /// </summary>
    private void FillPoolsWithSegmentData()
    {
      Dictionary<string, int> requiredPoolSizes = new Dictionary<string, int>();

      for (int i = 0; i < m_SegmentLibrary.Length; i++)
      {
        Dictionary<string, int> count = new Dictionary<string, int>();
        for (int j = 0; j < m_SegmentLibrary[i].m_GameEntities.Count; j++)
        {
          if (count.ContainsKey(m_SegmentLibrary[i].m_GameEntities[j].m_ID))
          {
            count[m_SegmentLibrary[i].m_GameEntities[j].m_ID]++;
          }
          else
          {
            count.Add(m_SegmentLibrary[i].m_GameEntities[j].m_ID, 1);
          }
        }

        // Merges this segment's counts into the running result, keeping the larger value per ID.
        foreach (KeyValuePair<string, int> element in count)
        {
          if (requiredPoolSizes.ContainsKey(element.Key))
          {
            if (element.Value > requiredPoolSizes[element.Key])
            {
              requiredPoolSizes[element.Key] = element.Value;
            }
          }
          else
          {
            requiredPoolSizes.Add(element.Key, element.Value);
          }
        }
      }

      foreach (KeyValuePair<string,int> element in requiredPoolSizes)
      {
        // Same GameObject-or-GameEntity handling as for extra resources.
        Object asset = m_LoadingManager.GetAsset(element.Key);
        GameObject go = asset as GameObject;
        if (go == null && asset is GameEntity)
        {
          go = (asset as GameEntity).gameObject;
        }

        // One pool per distinct ID across all segments; these are created after every other
        // category.
        m_Pools.CreateEntityPool(element.Key, go, element.Value);
      }
    }

    private void FillBossPools()
    {
      for(int i = 0; i < m_BossList.Length; i++)
      {
        GameObject go = m_LoadingManager.GetAsset(m_BossList[i]) as GameObject;
        // Bosses and turret visuals get one pooled instance each; go.gameObject is the same
        // GameObject as go.
        m_Pools.CreateGameObjectPool(m_BossList[i], go.gameObject, 1);
      }
    }

    private void FillTurretPools()
    {
      for (int i = 0; i < m_TurretVisualList.Length; i++)
      {
        GameObject go = m_LoadingManager.GetAsset(m_TurretVisualList[i]) as GameObject;
        m_Pools.CreateGameObjectPool(m_TurretVisualList[i], go.gameObject, 1);
      }
    }


  }
}
