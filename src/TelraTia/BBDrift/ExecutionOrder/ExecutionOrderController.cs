/*
 * Calls one lifecycle hook, chosen by m_FunctionType, on a list of IOrderableExecution behaviours
 * in list order. The list, rather than Unity's script order, decides who runs first.
 * ExecutionOrderParent fills m_Behaviors through AddBehaviors and RemoveBehaviors, and each change
 * rebuilds a parallel list of interface casts used for dispatch. The Awake and Start hooks fire
 * without checking the running flag or IsEnabled. The per-frame hooks run only while
 * ExecutionOrderParent.IsGameSceneRunning is true and skip entries whose IsEnabled is false.
 * LateFixedUpdate is driven by a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using TelraTia.Extensions;
using UnityEngine;

namespace TelraTia.BBDrift.ExecutionOrder
{
    public class ExecutionOrderController : MonoBehaviour
    {
        public enum eFunctionType
        {
            Awake = 0,
            Start,
            Update,
            LateUpdate,
            FixedUpdate,
            LateFixedUpdate,
            /// <summary>
            /// No hook in this class dispatches for PhysicsUpdate. PhysicsUpdateController makes
            /// those calls from its own OnUpdate.
            /// </summary>
            PhysicsUpdate,
        }

        [SerializeField]
        protected eFunctionType m_FunctionType;
        [HideInInspector]
        [SerializeField]
        protected List<MonoBehaviour> m_Behaviors = new List<MonoBehaviour>();
        /// <summary>
        /// Built lazily on first access and rebuilt by CacheBehaviours after every change. Entries
        /// that don't implement IOrderableExecution become null here, and the dispatch loops skip
        /// them.
        /// </summary>
        protected List<IOrderableExecution> CastedBehaviours
        {
            get
            {
                if (m_CastedBehaviours == null)
                {
                    CacheBehaviours();
                }

                return m_CastedBehaviours;
            }
        }

        private List<IOrderableExecution> m_CastedBehaviours;

		/// <summary>
		/// Cached so the coroutine doesn't allocate a new yield instruction on each fixed step.
		/// </summary>
		private WaitForFixedUpdate m_WaitForFixedUpdate = new WaitForFixedUpdate();
        private StoppableCoroutine m_LateFixedUpdateCoroutine;

        private void Awake()
        {
            if (m_FunctionType == eFunctionType.Awake)
            {
                for (int i = 0; i != CastedBehaviours.Count; i++)
                {
                    if (CastedBehaviours[i] != null)
                    {
					    CastedBehaviours[i].OnAwake();
                    }
                }
            }

            if (m_FunctionType == eFunctionType.LateFixedUpdate)
            {
                // Only LateFixedUpdate controllers create the coroutine, and OnDestroy stops it.
                m_LateFixedUpdateCoroutine = new StoppableCoroutine(this, LateFixedUpdate());
            }
        }

        private void Start()
        {
            if (m_FunctionType == eFunctionType.Start)
            {
                for (int i = 0; i != CastedBehaviours.Count; i++)
                {
                    if (CastedBehaviours[i] != null)
                    {
					    CastedBehaviours[i].OnStart();
                    }
                }
            }
        }

        private void Update()
        {
            if (!ExecutionOrderParent.IsGameSceneRunning)
                return;

            if (m_FunctionType == eFunctionType.Update)
            {
                for (int i = 0; i != CastedBehaviours.Count; i++)
                {
                    if (CastedBehaviours[i] != null && CastedBehaviours[i].IsEnabled)
                    {
					    CastedBehaviours[i].OnUpdate();
                    }
                }
            }
        }

        private void FixedUpdate()
        {
            if (!ExecutionOrderParent.IsGameSceneRunning)
                return;

            if (m_FunctionType == eFunctionType.FixedUpdate)
            {
                for (int i = 0; i != CastedBehaviours.Count; i++)
                {
                    if (CastedBehaviours[i] != null && CastedBehaviours[i].IsEnabled)
                    {
					    CastedBehaviours[i].OnFixedUpdate();
                    }
                }
            }
        }

        private void LateUpdate()
        {
            if (!ExecutionOrderParent.IsGameSceneRunning)
                return;

            if (m_FunctionType == eFunctionType.LateUpdate)
            {
                for (int i = 0; i != CastedBehaviours.Count; i++)
                {
                    if (CastedBehaviours[i] != null && CastedBehaviours[i].IsEnabled)
                    {
					    CastedBehaviours[i].OnLateUpdate();
                    }
                }
            }
        }

        private IEnumerator LateFixedUpdate()
        {
            while (true)
            {
				// Resumes after each fixed step. While the scene isn't running, it keeps waiting
				// instead of exiting, so dispatch resumes once the flag turns true.
				yield return m_WaitForFixedUpdate;

                if (!ExecutionOrderParent.IsGameSceneRunning)
                    continue;

                for (int i = 0; i != CastedBehaviours.Count; i++)
                {
                    if (CastedBehaviours[i] != null && CastedBehaviours[i].IsEnabled)
                    {
					    CastedBehaviours[i].OnLateFixedUpdate();
                    }
                }
            }
        }

        protected virtual void OnDestroy()
        {
            if (m_LateFixedUpdateCoroutine != null)
            {
                m_LateFixedUpdateCoroutine.Stop();
                m_LateFixedUpdateCoroutine = null;
            }
        }

        private void CacheBehaviours()
        {
            if (m_CastedBehaviours == null)
            {
                // Reuses the same list on later calls. Each rebuild adds exactly one entry per
                // m_Behaviors item, so indices match between the two lists.
                m_CastedBehaviours = new List<IOrderableExecution>(m_Behaviors.Count);
            }
            else
            {
                m_CastedBehaviours.Clear();
            }

            for (int i = 0; i < m_Behaviors.Count; ++i)
            {
                m_CastedBehaviours.Add(m_Behaviors[i] as IOrderableExecution);
            }
        }

        public void AddBehaviors(List<MonoBehaviour> addedBehaviors)
        {
            if (addedBehaviors == null || addedBehaviors.Count == 0)
                return;

            foreach (MonoBehaviour behaviour in addedBehaviors)
            {
                // Duplicates and nulls are skipped, so repeated calls with the same list from
                // ExecutionOrderParent only append new entries to the end.
                if (!m_Behaviors.Contains(behaviour) && behaviour != null)
                {
                    m_Behaviors.Add(behaviour);
                }
            }

            CacheBehaviours();
        }

        public void RemoveBehaviors(List<MonoBehaviour> removedBehaviors)
        {
            if (removedBehaviors == null || removedBehaviors.Count == 0)
                return;

            // Besides the requested removals, this also drops entries that don't implement the
            // interface and null or destroyed ones, since Unity's == treats destroyed objects as
            // null. An empty removal list returns before any of this cleanup runs.
            m_Behaviors.RemoveAll(x => !(x is IOrderableExecution));
            m_Behaviors.RemoveAll(x => removedBehaviors.Contains(x));
            m_Behaviors.RemoveAll(x => x == null);

            CacheBehaviours();
        }
    }
}
