using System.Collections.Generic;
using TelraTia.Patterns.Pooling.Generic;
using UnityEngine;

namespace TelraTia.Patterns.Pooling
{
    /// <summary>
    /// A pool of instances of one prefab, handed out by one of their components: taken instances are active,
    /// released ones inactive under the holder that made the pool (<see cref="ComponentPoolHolder.Init{T}"/>).
    /// </summary>
    public class ComponentPool<T> where T : Component
    {
        #region Fields

        private readonly Transform m_Holder;
        private readonly Pool<T> m_Pool;
        private readonly List<GameObject> m_Instances = new List<GameObject>();

        #endregion

        #region Properties

        public GameObject Prefab { get; set; }

        public int CountAll
        {
            get { return m_Pool.CountAll; }
        }

        #endregion

        #region Constructors

        internal ComponentPool(Transform holder)
        {
            m_Holder = holder;
            m_Pool = new Pool<T>(CreateInstance, null, OnGet, OnRelease);
        }

        #endregion

        #region Public Methods

        public void Fill(int count)
        {
            m_Pool.Fill(count);
        }

        public T Get()
        {
            return m_Pool.Get();
        }

        public void Release(T element)
        {
            m_Pool.Release(element);
        }

        /// <summary>
        /// Destroys the instances this pool made.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < m_Instances.Count; i++)
            {
                if (m_Instances[i] != null)
                {
                    Object.Destroy(m_Instances[i]);
                }
            }

            m_Instances.Clear();
            m_Pool.Clear();
        }

        #endregion

        #region Private Methods

        private T CreateInstance()
        {
            GameObject instance = Object.Instantiate(Prefab, m_Holder);
            instance.SetActive(false);
            m_Instances.Add(instance);

            return instance.GetComponent<T>();
        }

        private void OnGet(T element)
        {
            element.gameObject.SetActive(true);
        }

        private void OnRelease(T element)
        {
            element.gameObject.SetActive(false);
            element.transform.SetParent(m_Holder, true);
        }

        #endregion
    }
}
