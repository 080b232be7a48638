/*
 * A placeholder that, when initialised, picks one of its extra resources whose file name matches a
 * target of the current world-wide event. It takes that entity from RoadObjectPool, makes it a
 * child at local zero and initialises it with this object's random source and Colorizer. If there
 * is no event, no match, or the resource or pooled entity is missing, the placeholder deactivates
 * itself. OnRemoved returns the spawned entity to the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;

using TelraTia.BBDrift.WorldWideEvents;


namespace TelraTia.BBDrift.Common
{
    public class GameEntityEventCollidable : GameEntity
    {
		GameEntityCollidable m_SpawnedEntity;

        void OnDrawGizmos()
        {
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(transform.position, 1f);
        }

		public override void OnRemoved()
		{
			base.OnRemoved();
			if (m_SpawnedEntity != null)
			{
				// The field is cleared before the child's OnRemoved runs and before it goes back
				// to the pool, so the child is released only once.
				GameEntity ent = m_SpawnedEntity;
				m_SpawnedEntity = null;
				ent.OnRemoved();
				RoadObjectPool.ReleaseEntity(ent.ID, ent);
			}
		}

        protected override void InternalInit()
        {
            base.InternalInit();

			string eventEntity = SelectEventEntity();
			if (string.IsNullOrEmpty(eventEntity))
            {
                gameObject.SetActive(false);
                return;
            }
			eventEntity = LoadingManager.FormatPath(eventEntity);
			if (!m_LoadedResources.ContainsKey(eventEntity))
            {
				gameObject.SetActive(false);
                return;
            }

            GameEntity entity = m_LoadedResources[eventEntity] as GameEntity;
            if (entity == null)
            {
                entity = (m_LoadedResources[eventEntity] as GameObject).GetComponent<GameEntity>();
            }

            if (entity == null)
            {
                gameObject.SetActive(false);
                return;
            }

            // The pooled entity must be a GameEntityCollidable; any other type leaves this
            // placeholder inactive.
            m_SpawnedEntity = RoadObjectPool.GetEntity(entity.ID) as GameEntityCollidable;
            if (m_SpawnedEntity == null)
            {
                gameObject.SetActive(false);
                return;
            }
			m_SpawnedEntity.transform.parent = transform;
			m_SpawnedEntity.transform.localPosition = Vector3.zero;
			m_SpawnedEntity.SeedRandom(m_Random);
			m_SpawnedEntity.Initialize(Colorizer);
        }

		string SelectEventEntity()
		{
			if(!EventManager.Instance.HasCurrentEvent)
			{
				return string.Empty;
			}
			// The event's unlocked targets are fetched with this entity's random source, so both
			// the target choice and the pick below depend on it.
			List<string> unlockedTargetsInEvent = new List<string>(EventManager.Instance.GetCurrentTargetsWithVariety(m_Random));
			if(unlockedTargetsInEvent.Count == 0)
			{
				return string.Empty;
			}
			List<string> validEntityExtraResources = new List<string>();
			for (int i = 0; i < m_ExtraResourcesToLoad.Count; ++i)
			{
				// Compares only the file name without its extension with each target name. For
				// example, a path ending "Cone.prefab" matches the target "Cone".
				string targetName = Path.GetFileNameWithoutExtension(m_ExtraResourcesToLoad[i].path);
				if (unlockedTargetsInEvent.Exists(x=> x.CompareTo(targetName) == 0))
				{
					validEntityExtraResources.Add(m_ExtraResourcesToLoad[i].path);
				}
			}
			if(validEntityExtraResources.Count > 0)
			{
				return validEntityExtraResources[m_Random.Range(0, validEntityExtraResources.Count)];
			}

			return string.Empty;
		}
    }
}
