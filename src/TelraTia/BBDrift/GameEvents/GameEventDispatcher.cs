using System;
using System.Collections.Generic;

namespace TelraTia.BBDrift.GameEvents
{
    /// <summary>
    /// A type-keyed event bus: an event reaches the handlers added for its runtime type.
    /// </summary>
    public static class GameEventDispatcher
    {
        #region Nested Types

        private struct Handler
        {
            public Delegate Original;
            public Action<IGameEvent> Invoke;
        }

        #endregion

        #region Fields

        private static readonly Dictionary<Type, List<Handler>> m_Handlers = new Dictionary<Type, List<Handler>>();

        #endregion

        #region Public Methods

        public static void AddEventHandler<T>(Action<T> handler) where T : IGameEvent
        {
            List<Handler> handlers;
            if (!m_Handlers.TryGetValue(typeof(T), out handlers))
            {
                handlers = new List<Handler>();
                m_Handlers.Add(typeof(T), handlers);
            }

            handlers.Add(new Handler { Original = handler, Invoke = gameEvent => handler((T)gameEvent) });
        }

        public static void RemoveEventHandler<T>(Action<T> handler) where T : IGameEvent
        {
            List<Handler> handlers;
            if (m_Handlers.TryGetValue(typeof(T), out handlers))
            {
                int index = handlers.FindIndex(x => x.Original.Equals(handler));
                if (index >= 0)
                {
                    handlers.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Calls the handlers of the event's runtime type, as they stand when the dispatch starts.
        /// </summary>
        public static void DispatchEvent<T>(T gameEvent) where T : IGameEvent
        {
            List<Handler> handlers;
            if (!m_Handlers.TryGetValue(gameEvent.GetType(), out handlers))
            {
                return;
            }

            Handler[] current = handlers.ToArray();
            for (int i = 0; i < current.Length; i++)
            {
                current[i].Invoke(gameEvent);
            }
        }

        #endregion
    }
}
