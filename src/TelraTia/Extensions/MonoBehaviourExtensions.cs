/*
 * StartStoppableCoroutine builds a StoppableCoroutine, whose constructor starts it on self, and
 * returns it so the caller can stop it later. GetComponentInParent climbs from self's parent,
 * skipping disabled MonoBehaviours, as the GameObject version does.
 */
using System;
using System.Collections;
using UnityEngine;

namespace TelraTia.Extensions
{
    public static class MonoBehaviourExtensions
    {
        public static StoppableCoroutine StartStoppableCoroutine(this MonoBehaviour self, IEnumerator enumerator, bool isPausable = true)
        {
            return new StoppableCoroutine(self, enumerator, isPausable);
        }

        public static T GetComponentInParent<T>(this MonoBehaviour self) where T : Component
        {
            Transform parent = self.transform.parent;
            UnityEngine.Object retVal = null;

            while (parent != null && (retVal == null || (retVal is MonoBehaviour && !(retVal as MonoBehaviour).enabled)))
            {
                retVal = parent.GetComponent(typeof(T));
                parent = parent.parent;
            }

            return retVal as T;
        }
    }
}
