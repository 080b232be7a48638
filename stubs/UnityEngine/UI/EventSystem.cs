// Stand-in for UnityEngine.EventSystems.EventSystem (Unity UI): `current` is the first enabled event system, as in Unity.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        public static EventSystem current => s_Systems.Count > 0 ? s_Systems[0] : null;

        protected virtual void OnEnable() => s_Systems.Add(this);

        protected virtual void OnDisable() => s_Systems.Remove(this);
    }
}
