// Stand-in for UnityEngine.Rigidbody2D and ForceMode2D (Unity engine): values kept, moves applied to the transform at once, nothing simulated.
namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1
    }

    public sealed class Rigidbody2D : Component
    {
        [SerializeField] private Vector2 m_Velocity;
        [SerializeField] private float m_Mass = 1f;
        private Vector2 m_AddedForce;
        private Vector2 m_AddedImpulse;

        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

        public float mass { get { return m_Mass; } set { m_Mass = Mathf.Max(value, 0.0001f); } }

        public Vector2 position => transform.position;

        /// <summary>Nothing simulates the move, so the transform goes there at once.</summary>
        public void MovePosition(Vector2 position)
        {
            transform.position = new Vector3(position.x, position.y, transform.position.z);
        }

        /// <summary>The force is only kept (a simulation step would apply it).</summary>
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse) m_AddedImpulse += force;
            else m_AddedForce += force;
        }
    }
}
