using UnityEngine;

namespace TelraTia.Patterns.Pooling
{
    /// <summary>
    /// Put on each instance by the <see cref="GameObjectPool"/> that made it; sends the instance back there.
    /// </summary>
    public class GameObjectPoolTag : MonoBehaviour
    {
        /// <summary>
        /// The pool that made this object.
        /// </summary>
        internal GameObjectPool Pool { get; set; }

        public void Release()
        {
            Pool.Release(gameObject);
        }
    }
}
