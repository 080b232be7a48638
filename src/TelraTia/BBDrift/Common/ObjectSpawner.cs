/*
 * Drives the road spawner once loading is done, feeding it distances measured along the road
 * spawner's local y axis. Init gets a seeded Random, loads a RoadConfig, initializes the
 * RoadSpawner and then listens for new segments. From then on, Update passes the player car's road
 * distance each frame, and each spawned segment extends the road sections to its far end.
 */
using System;
using UnityEngine;
using TelraTia.SeededRandom;
using TelraTia.BBDrift.GameScene;
using TelraTia.BudgeAnimations;
using Random = TelraTia.SeededRandom.Random;

namespace TelraTia.BBDrift.Common
{
	public class ObjectSpawner: SingletonComponent<ObjectSpawner>, ISeed
	{
    private const float MINIMUM_START_DEADZONE = 20f;

    [SerializeField]
    protected RoadSpawner m_RoadSpawner;
    private bool m_IsInitialized;

    protected Random m_Random;
    
    protected override void Awake()
    {
      base.Awake();
      if (SingletonComponent<LoadingManager>.Instance.FinishedLoading == false)
      {
        SingletonComponent<LoadingManager>.Instance.OnLoadingDone += Init;
      }
      else
      {
        Init();
      }
    }

    protected void Update()
    {
      if (m_IsInitialized)
      {
        // Runs only after Init, so the RoadSpawner has already been initialized.
        m_RoadSpawner.UpdateRoadSpawner(RoadDistance(InGameServiceLocator.Instance.GetService<PlayerCar>().transform));
      }
    }

    public void Init()
    {
      m_Random = Root.GetRandomInstance(this);
      m_IsInitialized = true;

      RoadConfig roadConfig = ScriptableObject.CreateInstance<RoadConfig>();
      roadConfig.Load();
      m_RoadSpawner.Initialize(m_Random, roadConfig, CameraManager.Instance.MainCamera);
      InGameServiceLocator.Instance.GetService<SegmentSpawner>().SegmentSpawned += OnSegmentSpawned;
    }

    private void OnSegmentSpawned(int segmentUnitLength, Segment segment, GameObject createdSegment)
    {
      // Far end of the new segment: a segment whose origin sits at local y 100 with Length 50 sets
      // sections up to 150.
      m_RoadSpawner.SetRoadSections(RoadDistance(createdSegment.transform) + segment.Length);
    }

    private float RoadDistance(Transform target)
    {
      return m_RoadSpawner.transform.InverseTransformPoint(target.position).y;
    }

    public void SeedRandom(Random random)
    {
      // Replaces the generator with one derived from the supplied Random.
      m_Random = random.GetRandomInstance(this);
    }

    public int GetSeedOffset()
    {
      return 0;
    }
  }
}
