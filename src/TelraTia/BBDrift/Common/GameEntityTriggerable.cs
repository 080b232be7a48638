/*
 * Game entity that fans a trigger out to its list of Triggerable components and then raises
 * OnTriggered; on init it resets each listed component so they start untriggered.
 */
using System;
using System.Collections.Generic;
using TelraTia.BBDrift.GameScene;
using UnityEngine;

namespace TelraTia.BBDrift.Common
{
    public class GameEntityTriggerable : GameEntity
    {
        [SerializeField] protected List<Triggerable> m_TriggerList = new List<Triggerable>();

        public event Action OnTriggered;

        protected override void InternalInit()
        {
            base.InternalInit();

            for (int i = 0; i < m_TriggerList.Count; i++)
            {
                // Null slots in the serialized list are skipped here and in Trigger.
                if (m_TriggerList[i] != null)
                {
                    m_TriggerList[i].ResetTrigger();
                }
            }
        }

        public virtual void Trigger(GameEntity ge, params UnityEngine.Object[] parameters)
        {
            for (int i = 0; i < m_TriggerList.Count; i++)
            {
                if(m_TriggerList[i] != null)
                {
                    m_TriggerList[i].Trigger(ge, parameters);
                }
            }

            // Raised only after every listed component has handled the trigger.
            if (OnTriggered != null)
            {
                OnTriggered();
            }
        }
    }
}
