using System.Collections.Generic;
using TelraTia.Patterns.Pooling.Generic;
using UnityEngine;

namespace TelraTia.Patterns.Pooling
{
    /// <summary>
    /// A pool of instances of one prefab, kept under this object: taken instances are active, released ones inactive.
    /// Each instance carries a <see cref="GameObjectPoolTag"/> that can send it back here.
    /// </summary>
    public class GameObjectPool : MonoBehaviour
    {
        #region Fields

        [SerializeField]
        private GameObject m_Prefab;

        private Pool<GameObject> m_Pool;
        private readonly List<GameObject> m_Instances = new List<GameObject>();

        #endregion

        #region Properties

        public GameObject Prefab
        {
            get { return m_Prefab; }
            set { m_Prefab = value; }
        }

        public int CountAll
        {
            get { return m_Pool == null ? 0 : m_Pool.CountAll; }
        }

        private Pool<GameObject> InnerPool
        {
            get
            {
                if (m_Pool == null)
                {
                    m_Pool = new Pool<GameObject>(CreateInstance, null, OnGet, OnRelease);
                }

                return m_Pool;
            }
        }

        #endregion

        #region Public Methods

        public void Fill(int count)
        {
            InnerPool.Fill(count);
        }

        public GameObject Get()
        {
            return InnerPool.Get();
        }

        public void Release(GameObject element)
        {
            InnerPool.Release(element);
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
                    Destroy(m_Instances[i]);
                }
            }

            m_Instances.Clear();
            InnerPool.Clear();
        }

        #endregion

        #region Private Methods

        private GameObject CreateInstance()
        {
            GameObject instance = Instantiate(m_Prefab, transform);
            instance.SetActive(false);

            GameObjectPoolTag tag = instance.GetComponent<GameObjectPoolTag>();
            if (tag == null)
            {
                tag = instance.AddComponent<GameObjectPoolTag>();
            }
            tag.Pool = this;

            m_Instances.Add(instance);
            return instance;
        }

        private void OnGet(GameObject element)
        {
            element.SetActive(true);
        }

        private void OnRelease(GameObject element)
        {
            element.SetActive(false);
            element.transform.SetParent(transform, true);
        }

        #endregion
    }
}
