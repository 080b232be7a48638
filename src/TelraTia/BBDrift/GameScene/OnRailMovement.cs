/*
 * Moves a Rigidbody2D along waypoints stored as offsets from the object's local position at
 * initialization, advancing one step on each physics update it receives from the
 * PhysicsUpdateController. The waypoints come from the entity's data when that data has any, and
 * otherwise from the serialized list captured in Awake. Each initialization of the entity resets
 * the path index, direction, speed and registration. Visibility events turn movement on and off,
 * except for looping paths, which are enabled at initialization and never listen to visibility.
 * Removing the entity or destroying the object unregisters the behaviour.
 */
namespace TelraTia.BBDrift.GameScene
{
    using Common;
    using UnityEngine;
    using UnityEngine.Serialization;
    using TelraTia.BBDrift.ExecutionOrder;
    using System.Collections.Generic;

    public class OnRailMovement : MonoBehaviour, IPhysicsUpdate
    {

        #region Inspector variables

        public const string RAIL_MOVEMENT_KEY = "RAIL_MOVEMENT{0}";
        private const float BASE_SPEED = 1f;
        private const float DISTANCE_TO_REACH_WAYPOINT = 0.01f;
        private const int MINIMUM_POSITIONS_FOR_PING_PONG = 2;

        [SerializeField]
        private VisibilityUpdater m_VisibilityUpdater;
        [SerializeField]
        private Rigidbody2D m_Rigidbody;
        [SerializeField]
        private bool m_RecalculateBasedOnCarSpeed;
        [SerializeField]
        private bool m_PingPong;
        [SerializeField]
        private GameEntity m_Entity;
        [SerializeField]
        private bool m_Looping;

        [FormerlySerializedAs("m_Speed"), SerializeField]
        private float m_InitialSpeed = BASE_SPEED;

        [Header("Data"), SerializeField]
        private Vector2[] m_RelativePositions = new Vector2[2];
        #endregion

        #region Inner variables

        /// <summary>
        /// The serialized waypoints as they were in Awake. A later initialization with no data keys
        /// restores these, so it does not keep waypoints read from an earlier entity's data.
        /// </summary>
        private Vector2[] m_PrefabPositions;
        /// <summary>
        /// A value of +1 walks the waypoint array forward and -1 walks it backward; only ping-pong
        /// mode flips it.
        /// </summary>
        private int m_Direction = 1;
        private int m_CurrentPosition;
        private Vector2 m_StartLocalPosition;
        private float m_CurrentSpeed;

        private PhysicsUpdateController m_PhysicsUpdater;
        private bool m_PhysicsRegistered;
        #endregion

        #region Getters and setters
        /// <summary>
        /// Fetched lazily from the service locator and cached. OnGameEntityRemoved clears the
        /// cache, so the next access fetches it again.
        /// </summary>
        private PhysicsUpdateController PhysicsUpdater
        {
            get
            {
                if (m_PhysicsUpdater == null) {
                    m_PhysicsUpdater = InGameServiceLocator.Instance.GetService<PhysicsUpdateController>();
                }
                return m_PhysicsUpdater;
            }
        }

        public GameEntity LinkedEntity
        {
            get
            {
                return m_Entity;
            }
        }

        public bool IsMovementEnabled
        {
            get;
            set;
        }
        #endregion

        private void Awake()
        {
            ChangeVisibilityUpdater(m_VisibilityUpdater);
            m_PrefabPositions = m_RelativePositions;
            m_Entity.m_OnInitialized += Initialized;
            m_Entity.m_OnRemoved += OnGameEntityRemoved;
        }

        private void OnDestroy()
        {
            if (m_PhysicsRegistered && PhysicsUpdater != null)
            {
                PhysicsUpdater.UnregisterBehaviour(this);
            }
        }

        private void Initialized()
        {
            m_CurrentPosition = 0;
            m_Direction = 1;
            // Every waypoint is relative to this position, so it is captured before this
            // initialization moves anything.
            m_StartLocalPosition = transform.localPosition;
            CheckForLocalData();
            // Reset here because InitializeSpeed overwrites it only when
            // m_RecalculateBasedOnCarSpeed is set. InitializeSpeed must also run after
            // CheckForLocalData, since TotalDistance measures the waypoints just loaded.
            m_CurrentSpeed = m_InitialSpeed;
            InitializeSpeed(m_Entity.PlayerCar.VerticalSpeed);
            if (m_Looping)
            {
                IsMovementEnabled = true;
            }
            if (!m_PhysicsRegistered)
            {
                PhysicsUpdater.RegisterBehaviour(this);
                m_PhysicsRegistered = true;
            }
        }

        private void BecameVisible()
        {
            IsMovementEnabled = true;
        }

        private void BecameInvisible()
        {
            IsMovementEnabled = false;
        }

        public void OnPhysicsUpdate()
        {
            if (IsMovementEnabled && m_Entity.IsInitialized)
            {
                UpdateMovement();
            }
        }

        public void CheckForLocalData()
        {
            // Reads the keys RAIL_MOVEMENT0, RAIL_MOVEMENT1, and so on in order, and stops at the
            // first missing key, so a gap ends the list. Each value is unboxed as a Vector3 and
            // its z is dropped.
            int count = 0;
            List<Vector2> vectors = new List<Vector2>();
            while (true)
            {
                object vectorObject = m_Entity.Data[string.Format(RAIL_MOVEMENT_KEY, count)];
                if (vectorObject != null)
                {
                    var coord = (Vector2)(Vector3)vectorObject;
                    vectors.Add(coord);
                }
                else
                {
                    break;
                }
                count++;
            }

            // When there are no data keys, play mode restores the prefab waypoints; outside play
            // mode the current array is kept.
            if (vectors.Count > 0)
            {
                m_RelativePositions = vectors.ToArray();
            }
            else if (Application.isPlaying)
            {
                m_RelativePositions = m_PrefabPositions;
            }
        }

        public void ChangeVisibilityUpdater(VisibilityUpdater visibilityUpdater)
        {
            // Looping paths never subscribe to visibility events, so leaving the view never pauses
            // them.
            if (m_Looping) {
                return;
            }

            if (m_VisibilityUpdater != null)
            {
                m_VisibilityUpdater.BecameVisible -= BecameVisible;
                m_VisibilityUpdater.BecameInvisible -= BecameInvisible;
            }
            m_VisibilityUpdater = visibilityUpdater;
            if (m_VisibilityUpdater != null)
            {
                m_VisibilityUpdater.BecameVisible += BecameVisible;
                m_VisibilityUpdater.BecameInvisible += BecameInvisible;
            }
        }

        protected virtual void UpdateMovement()
        {
            // dest is in local space. The step toward it is capped at speed times delta time, and
            // that local-space difference is added unchanged to the world position passed to
            // MovePosition.
            Vector2 dest = m_StartLocalPosition + m_RelativePositions[m_CurrentPosition];
            Vector2 newPos = Vector2.MoveTowards(transform.localPosition , dest, m_CurrentSpeed * Time.deltaTime);

            Vector2 finalMove = (Vector2)transform.position + (newPos - (Vector2)transform.localPosition);

            m_Rigidbody.MovePosition(finalMove);

            if (Vector2.Distance((Vector2)transform.localPosition, dest) <= DISTANCE_TO_REACH_WAYPOINT)
            {
                // At an end of the array, the index is set so that the += m_Direction below lands
                // correctly. With 3 waypoints, a forward loop sets -1, which becomes 0. Ping-pong
                // flips direction, so index 2 becomes 1. Otherwise the index subtracts and then
                // adds m_Direction, staying on the last waypoint, so the body stays there.
                if ((m_Direction > 0 && m_CurrentPosition == m_RelativePositions.Length - 1) || (m_Direction < 0 && m_CurrentPosition == 0))
                {
                    if (m_Looping)
                    {
                        if (m_Direction > 0)
                        {
                            m_CurrentPosition = -1;
                        }
                        else
                        {
                            m_CurrentPosition = m_RelativePositions.Length;
                        }
                    } else if (m_PingPong && m_RelativePositions.Length >= MINIMUM_POSITIONS_FOR_PING_PONG)
                    {
                        m_Direction = -m_Direction;
                    }
                    else
                    {
                        m_CurrentPosition -= m_Direction;
                    }
                }

                m_CurrentPosition += m_Direction;
            }
        }

        /// <summary>
        /// Sums the lengths of the segments between consecutive waypoints; for example (0,0),
        /// (3,4), (3,0) gives 5 + 4 = 9. The offset from the start position to the first waypoint
        /// is not counted.
        /// </summary>
        private float TotalDistance()
        {
            float result = 0f;
            if (m_RelativePositions.Length > 1)
            {
                for (int i = 1; i < m_RelativePositions.Length; i++)
                {
                    result += (m_RelativePositions[i] - m_RelativePositions[i - 1]).magnitude;
                }
            }
            else
            {
                result = 25f; // Assume default size of pedestrian lane in Level Maker
            }

            return result;
        }

        private void InitializeSpeed(float carSpeed)
        {
            if (m_RecalculateBasedOnCarSpeed)
            {
                // Example: an initial speed of 2, a car speed of 30 and a total distance of 50
                // give 2 × 2 × 2 = 8 units per second.
                m_CurrentSpeed = (m_InitialSpeed * (carSpeed / 15f)) * (TotalDistance() / 25f); // Default pace for pedestrian lanes is 15 and 25.
            }
        }

        private void OnGameEntityRemoved()
        {
            if (m_PhysicsRegistered && PhysicsUpdater != null)
            {
                PhysicsUpdater.UnregisterBehaviour(this);
                // Clearing the flag and the cache lets Initialized register again if the entity is
                // initialized anew.
                m_PhysicsRegistered = false;
                m_PhysicsUpdater = null;
            }
        }
    }
}
