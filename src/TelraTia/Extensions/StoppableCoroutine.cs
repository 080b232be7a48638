/*
 * Wraps an enumerator and starts itself on the given MonoBehaviour, so Unity drives its MoveNext.
 * While PauseManager reports paused and the coroutine is pausable, MoveNext returns true without
 * advancing the inner enumerator. Stop makes the next MoveNext return false, which ends the
 * coroutine whether paused or not.
 */
using System.Collections;
using UnityEngine;

namespace TelraTia.Extensions
{
    public class StoppableCoroutine : IEnumerator
    {
        bool m_Stop;
        IEnumerator m_Enumerator;
        bool m_IsPausable = true;

        public StoppableCoroutine(MonoBehaviour monoBehaviour, IEnumerator enumerator, bool isPausable = true)
        {
            m_Enumerator = enumerator;
            m_IsPausable = isPausable;
            monoBehaviour.StartCoroutine(this);
        }

        public object Current
        {
            get { return m_Enumerator.Current; }
        }

        public bool MoveNext()
        {
            if (PauseManager.Instance.IsPaused && m_IsPausable)
            {
                return !m_Stop;
            }
            else
            {
                return (!m_Stop && m_Enumerator.MoveNext());
            }
        }

        public void Reset()
        {
            m_Enumerator.Reset();
        }

        public void Stop()
        {
            m_Stop = true;
        }
    }
}
