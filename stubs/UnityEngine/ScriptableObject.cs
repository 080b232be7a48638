// Stand-in for UnityEngine.ScriptableObject (Unity engine): CreateInstance calls Awake and OnEnable, as Unity does.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> s_All = new List<ScriptableObject>();

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(string className)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type t in a.GetTypes())
                {
                    if (t.Name == className && typeof(ScriptableObject).IsAssignableFrom(t)) return CreateInstance(t);
                }
            }
            return null;
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            SerializedCopy.FillNulls(so);
            s_All.Add(so);
            so.SendLifeMessage("Awake");
            so.SendLifeMessage("OnEnable");
            return so;
        }

        internal override Object CloneAsset()
        {
            var copy = (ScriptableObject)base.CloneAsset();
            s_All.Add(copy);
            copy.SendLifeMessage("Awake");
            copy.SendLifeMessage("OnEnable");
            return copy;
        }

        internal override void DestroyNow()
        {
            if (m_IsDestroyed) return;
            SendLifeMessage("OnDisable");
            SendLifeMessage("OnDestroy");
            s_All.Remove(this);
            base.DestroyNow();
        }

        private void SendLifeMessage(string message)
        {
            for (Type t = GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try
                {
                    m.Invoke(this, null);
                }
                catch (TargetInvocationException e)
                {
                    EngineLoop.Report(e.InnerException ?? e);
                }
                return;
            }
        }
    }
}
