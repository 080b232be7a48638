/*
 * Holds the editor-set list of ordered behaviours and pushes it to every ExecutionOrderController
 * among its children. It also owns the static IsGameSceneRunning flag those controllers check
 * before per-frame dispatch. OnValidate strips entries that aren't IOrderableExecution, including
 * empty slots. BehaviorsChanged then adds the current entries and removes those gone since its
 * last call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.BBDrift.ExecutionOrder
{
	[ExecuteInEditMode]
	public class ExecutionOrderParent : MonoBehaviour
	{
		[Header("IOrderableExecution Monobehaviours")]
		[SerializeField]
		private List<MonoBehaviour> m_Behaviors = new List<MonoBehaviour>();
		/// <summary>
		/// Not serialized, so after a reload it starts empty and the first diff removes nothing.
		/// BehaviorsChanged also needs m_Controllers, which OnValidate sets.
		/// </summary>
		private List<MonoBehaviour> m_PreviousBehaviors = new List<MonoBehaviour>();
		private ExecutionOrderController[] m_Controllers;

		private static bool m_IsGameSceneRunning = false;
		public static bool IsGameSceneRunning
		{
			get { return m_IsGameSceneRunning; }
			set { m_IsGameSceneRunning = value; }
		}

		private void OnValidate()
		{
			// Find controller in children
			m_Controllers = GetComponentsInChildren<ExecutionOrderController>();

			List<MonoBehaviour> invalidBehaviors = new List<MonoBehaviour>();

			//Check if there are any invalid behaviors
			foreach (MonoBehaviour behaviour in m_Behaviors)
			{
				if (!(behaviour is IOrderableExecution))
				{
					invalidBehaviors.Add(behaviour);
				}
			}

			m_Behaviors.RemoveAll(x => invalidBehaviors.Contains(x));

			BehaviorsChanged();
		}

		public void BehaviorsChanged()
		{
			List<MonoBehaviour> behaviorsToRemove = new List<MonoBehaviour>();

			foreach (MonoBehaviour behavior in m_PreviousBehaviors)
			{
				if (!m_Behaviors.Contains(behavior))
				{
					behaviorsToRemove.Add(behavior);
				}
			}

			foreach (ExecutionOrderController controller in m_Controllers)
			{
				controller.AddBehaviors(m_Behaviors);
				controller.RemoveBehaviors(behaviorsToRemove);
			}

			m_PreviousBehaviors.Clear();
			m_PreviousBehaviors.AddRange(m_Behaviors);
		}
	}
}
