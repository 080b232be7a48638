/*
 * Steps 2D physics and DOTween by hand from its OnUpdate, which runs when a controller dispatches
 * OnUpdate to it. OnAwake turns off automatic simulation and transform sync and switches DOTween's
 * default update type to manual; OnDestroy restores all three. Each running frame, it calls
 * OnPhysicsUpdate hooks, updates tweens, syncs transforms and simulates. It then calls
 * OnLatePhysicsUpdate hooks.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace TelraTia.BBDrift.ExecutionOrder
{
	public class PhysicsUpdateController : ExecutionOrderController, IOrderableExecution
	{
		/// <summary>
		/// Parallel lists kept index-aligned by registering and unregistering both together. The
		/// MonoBehaviour side supplies the active and enabled checks.
		/// </summary>
		private List<MonoBehaviour> m_UpdateList = new List<MonoBehaviour>();
		private List<IPhysicsUpdate> m_CastedUpdateList = new List<IPhysicsUpdate>();
		private float m_FixedDeltaTime;

		public bool IsEnabled
		{
			get { return true; }
		}

		public string Name
		{
			get { return "PhysicsUpdater"; }
		}

		public float FixedDeltaTime
		{
			get { return m_FixedDeltaTime; }
		}

		protected override void OnDestroy()
		{
			Physics2D.autoSimulation = true;
			Physics2D.autoSyncTransforms = true;
			DOTween.defaultUpdateType = UpdateType.Normal;
		}

		public void RegisterBehaviour(MonoBehaviour behaviour)
		{
			m_UpdateList.Add(behaviour);
			m_CastedUpdateList.Add(behaviour as IPhysicsUpdate);
		}

		public void UnregisterBehaviour(MonoBehaviour behaviour)
		{
			m_UpdateList.Remove(behaviour);
			m_CastedUpdateList.Remove(behaviour as IPhysicsUpdate);
		}

		public void OnStart() { }

		public void OnAwake()
		{
			Physics2D.autoSimulation = false;
			Physics2D.autoSyncTransforms = false;
			DOTween.defaultUpdateType = UpdateType.Manual;
		}

		public void OnUpdate()
		{
			if (!ExecutionOrderParent.IsGameSceneRunning)
				return;

			// While paused, tweens still advance because DOTween also gets unscaled time, but
			// physics and hooks don't run.
			if (Time.timeScale == 0 && Time.deltaTime == 0)
			{
				UpdateDoTween();
				return;
			}

			// Call physics update only on frames we simulate
			for (int i = 0; i != CastedBehaviours.Count; i++)
			{
				IOrderableExecution behaviour = CastedBehaviours[i];
				if (behaviour != null && behaviour.IsEnabled)
				{
					behaviour.OnPhysicsUpdate();
				}
			}

			// Update registered behaviours that are active and enabled
			for (int i = 0; i < m_CastedUpdateList.Count; ++i)
			{
				// Uses activeSelf, so a behaviour under an inactive parent is still updated.
				if (m_CastedUpdateList[i] != null && m_UpdateList[i].gameObject.activeSelf && m_UpdateList[i].enabled)
				{
					m_CastedUpdateList[i].OnPhysicsUpdate();
				}
			}

			UpdateDoTween();
			Physics2D.SyncTransforms();

			float elapsedTime = Time.deltaTime;
			// Splits the frame time into fixedDeltaTime steps plus a remainder: 0.05 s with a 0.02
			// s step simulates 0.02, 0.02 and about 0.01. FixedDeltaTime exposes the size of the
			// last step.
			while (elapsedTime > 0)
			{
				if (elapsedTime >= Time.fixedDeltaTime)
				{
					m_FixedDeltaTime = Time.fixedDeltaTime;
					elapsedTime -= Time.fixedDeltaTime;
				}
				else
				{
					m_FixedDeltaTime = elapsedTime;
					elapsedTime = 0;
				}

				Physics2D.Simulate(m_FixedDeltaTime);
			}

			// Call late physics update, again only on frames we simulate
			for (int i = 0; i != CastedBehaviours.Count; i++)
			{
				if (CastedBehaviours[i] != null && CastedBehaviours[i].IsEnabled)
				{
					CastedBehaviours[i].OnLatePhysicsUpdate();
				}
			}
		}

		public void OnLateUpdate() { }

		public void OnFixedUpdate() { }

		public void OnLateFixedUpdate() { }

		public void OnPhysicsUpdate() { }

		public void OnLatePhysicsUpdate() { }

		private void UpdateDoTween()
		{
			DOTween.ManualUpdate(Time.deltaTime, Time.unscaledDeltaTime);
		}
	}
}
