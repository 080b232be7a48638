/*
 * The base trigger behaviour. Trigger switches on every object in m_ToTurnOnOnTrigger, switches
 * off every one in m_ToTurnOffOnTrigger, then raises m_OnTriggered; ResetTrigger applies the
 * opposite states. The GameEntity and parameters are accepted for subclasses and are not used
 * here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using TelraTia.BBDrift.Common;

namespace TelraTia.BBDrift.GameScene
{
	public class Triggerable : UnityEngine.MonoBehaviour
	{
		/// <summary>
		/// Raised at the end of Trigger, after the objects are toggled; ResetTrigger does not raise
		/// it.
		/// </summary>
		public Action m_OnTriggered;

		[SerializeField] protected List<GameObject> m_ToTurnOffOnTrigger = new List<GameObject>();
		[SerializeField] protected List<GameObject> m_ToTurnOnOnTrigger = new List<GameObject>();

		public virtual void Trigger(GameEntity ge, params UnityEngine.Object[] parameters)
		{
			// Turn-on runs before turn-off, so an object in both lists ends up inactive.
			// ResetTrigger keeps the same order and so leaves such an object active.
			for (int index = 0; index < m_ToTurnOnOnTrigger.Count; index++)
			{
				m_ToTurnOnOnTrigger[index].SetActive(true);
			}

			for (int index = 0; index < m_ToTurnOffOnTrigger.Count; index++)
			{
				m_ToTurnOffOnTrigger[index].SetActive(false);
			}

			if (m_OnTriggered != null)
			{
				m_OnTriggered();
			}
		}

		public virtual void ResetTrigger()
		{
			for (int index = 0; index < m_ToTurnOnOnTrigger.Count; index++)
			{
				m_ToTurnOnOnTrigger[index].SetActive(false);
			}

			for (int index = 0; index < m_ToTurnOffOnTrigger.Count; index++)
			{
				m_ToTurnOffOnTrigger[index].SetActive(true);
			}
		}
	}
}
