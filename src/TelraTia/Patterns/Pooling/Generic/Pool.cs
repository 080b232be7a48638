using System;
using System.Collections.Generic;

namespace TelraTia.Patterns.Pooling.Generic
{
    /// <summary>
    /// A generic object pool: released objects are kept and handed out again before new ones are created.
    /// </summary>
    [Serializable]
    public class Pool<T>
    {
        #region Fields

        private readonly Func<T> m_Create;
        private readonly Action<T> m_OnCreate;
        private readonly Action<T> m_OnGet;
        private readonly Action<T> m_OnRelease;

        private readonly Stack<T> m_Available = new Stack<T>();

        private int m_CountAll;

        #endregion

        #region Properties

        /// <summary>
        /// Objects this pool created and still owns, given out or not.
        /// </summary>
        public int CountAll
        {
            get { return m_CountAll; }
        }

        #endregion

        #region Constructors

        public Pool(Func<T> create, Action<T> onCreate = null, Action<T> onGet = null, Action<T> onRelease = null)
        {
            m_Create = create;
            m_OnCreate = onCreate;
            m_OnGet = onGet;
            m_OnRelease = onRelease;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates the given number of objects and keeps them ready.
        /// </summary>
        public void Fill(int count)
        {
            for (int i = 0; i < count; i++)
            {
                m_Available.Push(Create());
            }
        }

        /// <summary>
        /// A released object if there is one, else a new one.
        /// </summary>
        public T Get()
        {
            T element = m_Available.Count > 0 ? m_Available.Pop() : Create();

            if (m_OnGet != null)
            {
                m_OnGet(element);
            }

            return element;
        }

        /// <summary>
        /// Takes an object back so that a later Get hands it out again.
        /// </summary>
        public void Release(T element)
        {
            if (m_OnRelease != null)
            {
                m_OnRelease(element);
            }

            m_Available.Push(element);
        }

        public void Release(List<T> elements)
        {
            for (int i = 0; i < elements.Count; i++)
            {
                Release(elements[i]);
            }
        }

        /// <summary>
        /// Forgets every object of the pool.
        /// </summary>
        public void Clear()
        {
            m_Available.Clear();
            m_CountAll = 0;
        }

        #endregion

        #region Private Methods

        private T Create()
        {
            T element = m_Create();
            m_CountAll++;

            if (m_OnCreate != null)
            {
                m_OnCreate(element);
            }

            return element;
        }

        #endregion
    }
}
