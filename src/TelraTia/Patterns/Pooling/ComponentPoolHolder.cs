using UnityEngine;

namespace TelraTia.Patterns.Pooling
{
    /// <summary>
    /// The scene object that holds the instances of a <see cref="ComponentPool{T}"/>.
    /// </summary>
    public class ComponentPoolHolder : MonoBehaviour
    {
        /// <summary>
        /// A new empty pool whose instances live under this object.
        /// </summary>
        public ComponentPool<T> Init<T>() where T : Component
        {
            return new ComponentPool<T>(transform);
        }
    }
}
