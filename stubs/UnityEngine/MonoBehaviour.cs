// Stand-in for UnityEngine.MonoBehaviour (Unity engine): the script life (Awake, OnEnable, Start, the updates,
// OnDisable, OnDestroy), coroutines and Invoke. The frames themselves are stepped by EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_EnableCalled;
        internal bool m_Started;
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        public bool useGUILayout { get; set; } = true;

        public static void print(object message) => Debug.Log(message);

        #region Life

        internal void OnBecameActive()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                EngineLoop.Register(this);
                Messages.Send(this, "Awake", null);
                if (IsNull(this)) return;
            }
            if (m_Enabled && !m_EnableCalled && m_GameObject.activeInHierarchy)
            {
                m_EnableCalled = true;
                Messages.Send(this, "OnEnable", null);
            }
        }

        internal void OnBecameInactive()
        {
            if (m_EnableCalled)
            {
                m_EnableCalled = false;
                Messages.Send(this, "OnDisable", null);
            }
            if (m_GameObject == null || !m_GameObject.activeInHierarchy) StopAllCoroutines();
        }

        internal void OnDestroyedByEngine()
        {
            if (m_EnableCalled)
            {
                m_EnableCalled = false;
                Messages.Send(this, "OnDisable", null);
            }
            StopAllCoroutines();
            CancelInvoke();
            if (m_Awoken)
            {
                Messages.Send(this, "OnDestroy", null);
            }
            EngineLoop.Unregister(this);
        }

        #endregion

        #region Coroutines

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (IsNull(this) || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            m_Coroutines.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            object result = Messages.Invoke(this, methodName, value, value != null);
            return result is IEnumerator e ? StartCoroutine(e) : null;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.Stop();
        }

        public void StopCoroutine(IEnumerator routine)
        {
            if (routine == null) return;
            foreach (Coroutine c in m_Coroutines.ToArray())
            {
                if (c.Root == routine) c.Stop();
            }
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in m_Coroutines.ToArray())
            {
                if (c.MethodName == methodName) c.Stop();
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in m_Coroutines.ToArray()) c.Stop();
            m_Coroutines.Clear();
        }

        #endregion

        #region Invoke

        public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time, -1f);

        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop.AddInvoke(this, methodName, time, repeatRate);

        public void CancelInvoke() => EngineLoop.CancelInvokes(this, null);

        public void CancelInvoke(string methodName) => EngineLoop.CancelInvokes(this, methodName);

        public bool IsInvoking() => EngineLoop.IsInvoking(this, null);

        public bool IsInvoking(string methodName) => EngineLoop.IsInvoking(this, methodName);

        #endregion
    }

    /// <summary>Finds and calls Unity messages (Awake, Update, OnTriggerEnter2D, ...) by name, as the engine does.</summary>
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo[]> s_Cache = new Dictionary<(Type, string), MethodInfo[]>();

        private static MethodInfo[] Find(Type type, string name)
        {
            if (s_Cache.TryGetValue((type, name), out MethodInfo[] found)) return found;
            var list = new List<MethodInfo>();
            var seen = new HashSet<string>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    string signature = string.Join(",", m.GetParameters().Select(p => p.ParameterType.FullName));
                    if (seen.Add(signature)) list.Add(m);
                }
            }
            found = list.ToArray();
            s_Cache[(type, name)] = found;
            return found;
        }

        internal static bool Has(Type type, string name) => Find(type, name).Length > 0;

        /// <summary>Calls the message; a returned IEnumerator is started as a coroutine. Returns whether a receiver existed.</summary>
        internal static bool Send(MonoBehaviour target, string name, object arg)
        {
            MethodInfo[] methods = Find(target.GetType(), name);
            if (methods.Length == 0) return false;
            object result = Invoke(target, methods, arg, arg != null, out bool called);
            if (result is IEnumerator routine && !Object.IsNull(target)) target.StartCoroutine(routine);
            return called;
        }

        internal static object Invoke(MonoBehaviour target, string name, object arg, bool hasArg)
        {
            MethodInfo[] methods = Find(target.GetType(), name);
            if (methods.Length == 0)
            {
                Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + name + " couldn't be called.");
                return null;
            }
            return Invoke(target, methods, arg, hasArg, out _);
        }

        private static object Invoke(MonoBehaviour target, MethodInfo[] methods, object arg, bool hasArg, out bool called)
        {
            called = false;
            MethodInfo chosen = null;
            object[] args = null;
            if (hasArg)
            {
                chosen = methods.FirstOrDefault(m => m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(arg));
                if (chosen != null) args = new[] { arg };
            }
            if (chosen == null)
            {
                chosen = methods.FirstOrDefault(m => m.GetParameters().Length == 0);
            }
            if (chosen == null)
            {
                chosen = methods.FirstOrDefault(m => m.GetParameters().Length == 1);
                if (chosen == null) return null;
                Type p = chosen.GetParameters()[0].ParameterType;
                args = new[] { p.IsValueType ? Activator.CreateInstance(p) : null };
            }
            called = true;
            try
            {
                return chosen.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                EngineLoop.Report(e.InnerException ?? e);
                return null;
            }
        }
    }
}
