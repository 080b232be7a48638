/*
 * Fires rows of projectiles from one or more firing transforms on a cooldown, leaving subclasses
 * to supply, initialise and register each projectile. Init picks the base firing data, and
 * ResetFiringData copies it into the current data that every shot reads. The tri-shot and boost
 * methods rewrite the current rows and angles, and a reset restores the base. A caller drives
 * timing through FixedUpdateFiringComponent, which runs UpdateFiring; Fire then chooses locations,
 * ShootFiringLocation computes the spread and FireRow places each projectile. Spawned lasers stay
 * in m_ActiveLasers until they report done, so damage and visual changes reach them while they are
 * alive.
 */
using TelraTia.BBDrift;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene {
    public abstract class BaseFiringComponent : MonoBehaviour {

        /// <summary>
        /// Per-weapon settings. RowAngles is indexed by row, so it must hold at least Rows entries
        /// for FireRow and the boost methods.
        /// </summary>
        [Serializable]
        public struct FiringData {
            public string ProjectilePrefab;
            public float Damage;
            public int Rows;
            public float[] RowAngles;
            public float GapBetweenBullets;
            public float Speed;
            public float MaxLifetime;
            public float Cooldown;

            /// <summary>
            /// One straight row. Init uses this with the stock bullet path when neither the passed
            /// data nor the serialized data has any rows.
            /// </summary>
            public FiringData(string prefabName) {
                ProjectilePrefab = prefabName;
                Damage = 1f;
                Rows = 1;
                RowAngles = new float[]{0};
                GapBetweenBullets = 0f;
                Speed = 10f;
                MaxLifetime = 3f;
                Cooldown = 1f;
            }
        }

        private const string FIRING_COMPONENT_TAG = "FIRING_COMPONENT";
        private static readonly string[] PLAYER_PROJECTILE_LAYERS = { "Destructible", "IndestructibleWall" };
        private const string DEFAULT_BULLET_PREFAB = "Prefabs/Projectiles/Bullet";
        /// <summary>
        /// Tri-shot multiplies the row count by three and, starting from a single row, tilts the
        /// outer rows by plus and minus this many degrees.
        /// </summary>
        private const int NUMBER_OF_TRISHOT_ROWS = 3;
        private const float VFIRING_ANGLE_DEGREES = 25f;

        [SerializeField] protected PlayerMovementController m_PlayerMovementController = default;
        [SerializeField] protected Transform m_FiringLocation = default;
        [SerializeField] protected List<Transform> m_FiringLocations = new List<Transform>();
        [SerializeField] protected FiringData m_StartFiringData = default;
        [SerializeField] protected bool m_CanFire = false;
        [SerializeField] protected bool m_AlternateBetweenRows = false;
        [SerializeField] protected List<Collider2D> m_CollidersToIgnoreCollisionsWith = null;
        [SerializeField] protected AudioClip[] m_TriShotSFXs = null;
        [Tooltip("This will attempt to determine if anything destructable/indestructablewall is infront of the shot location before it spawns. Should only use for things that can shoot through walls (currently players)")]
        [SerializeField] protected bool m_TrySpawnCastOnce = false;

        /// <summary>
        /// Working copy read by every shot. The modifier methods edit it in place, while
        /// m_StartFiringData keeps the base for ResetFiringData.
        /// </summary>
        protected FiringData m_CurrentFiringData = default;
        protected float m_MovingSpeed = 0f;
        protected List<LaserComponent> m_ActiveLasers = new List<LaserComponent>();
        protected bool m_IsTrishotFiring = false;

        /// <summary>
        /// Seconds until the next shot. It can go negative within a step, and that overshoot
        /// becomes the shot's latency.
        /// </summary>
        private float m_NextBullet = 0f;
        /// <summary>
        /// Running spawn offset shared by ShootFiringLocation and FireRow. Each row adds one gap to
        /// it, so rows must be fired in order after the start offset is set.
        /// </summary>
        private Vector3 m_CenterOffset = Vector3.zero;
        private float m_SideShotDamage = 1f;
        /// <summary>
        /// Next row index for alternate-row mode. It is shared across all firing locations and
        /// wraps to zero at Rows.
        /// </summary>
        private int m_NextRowToFire = 0;

        /// <summary>
        /// Round-robin position in m_FiringLocations when alternating between firing positions.
        /// </summary>
        private int m_CurrentFiringLocationIndex = 0;

        protected abstract GameObject GetProjectile();
        protected abstract void OnProjectileSpawned(ProjectileComponent projectile);
        protected abstract void InitProjectile(ProjectileComponent projectile);

        public float BulletPerMinute {
            // Shots per minute from a cooldown in seconds: a 0.5 s cooldown gives 120, and a zero
            // cooldown gives infinity under float division.
            get { return 60f / m_CurrentFiringData.Cooldown; }
        }

        public bool CanFire {
            get { return m_CanFire; }
            set {
                // Enabling loads a full cooldown, so the first shot comes one cooldown after
                // firing is turned on rather than at once.
                if (value) m_NextBullet = m_CurrentFiringData.Cooldown;
                m_CanFire = value;
            }
        }
        public float Damage {
            get { return m_CurrentFiringData.Damage; }
            set { m_CurrentFiringData.Damage = value; }
        }
        public float SideShotDamage {
            get { return m_SideShotDamage; }
            set { m_SideShotDamage = value; }
        }
        public string ProjectilePrefab {
            get { return m_CurrentFiringData.ProjectilePrefab; }
            set { m_CurrentFiringData.ProjectilePrefab = value; }
        }
        public int Rows {
            get { return m_CurrentFiringData.Rows; }
            set { m_CurrentFiringData.Rows = value; }
        }
        public float[] RowAngles {
            get { return m_CurrentFiringData.RowAngles; }
            set { m_CurrentFiringData.RowAngles = value; }
        }
        public float GapBetweenBullets {
            get { return m_CurrentFiringData.GapBetweenBullets; }
            set { m_CurrentFiringData.GapBetweenBullets = value; }
        }
        public float Speed {
            get { return m_CurrentFiringData.Speed; }
            set { m_CurrentFiringData.Speed = value; }
        }
        public float MaxLifetime {
            get { return m_CurrentFiringData.MaxLifetime; }
            set { m_CurrentFiringData.MaxLifetime = value; }
        }
        public float Cooldown {
            get { return m_CurrentFiringData.Cooldown; }
            set { m_CurrentFiringData.Cooldown = value; }
        }

        public bool LaserActive {
            get { return m_ActiveLasers.Count > 0; }
        }

        public bool AlternateBetweenFiringPositions { get; set;}

        public List<Transform> FiringLocations
        {
            get => m_FiringLocations;
        }

        public virtual void Init(FiringData data = default) {
            // default(FiringData) has zero rows, so Rows is the marker for whether data was
            // passed. The serialized start data is tried next, then the stock bullet.
            if (data.Rows != 0) {
                LoadBaseFiringData(data);
            }
            else if (m_StartFiringData.Rows != 0) {
                LoadBaseFiringData(m_StartFiringData);
            }
            else {
                LoadBaseFiringData(new FiringData(DEFAULT_BULLET_PREFAB));
            }
            // Copies the chosen base into the current data and repairs the prefab path and the
            // angle array.
            ResetFiringData();
        }

        public void LoadBaseFiringData(FiringData data) {
            m_StartFiringData = data;
        }

        public void SetFiringData(FiringData data) {
            // An empty prefab in the new data keeps the current one. Base data is untouched, so
            // ResetFiringData undoes this.
            if (string.IsNullOrEmpty(data.ProjectilePrefab)) {
                data.ProjectilePrefab = m_CurrentFiringData.ProjectilePrefab;
            }
            m_CurrentFiringData = data;
        }

        public void FixedUpdateFiringComponent(float deltatime) {
            // This is not a Unity message, so the owner must call it each fixed step. Nothing
            // advances while m_CanFire is false.
            if (m_CanFire) UpdateFiring(deltatime);
        }

        public void ForceFire() {
            Fire();
        }

        public Action OnLaserDone { get; set; }

        public void ExtendLaser(float duration) {
            for (int i = 0; i < m_ActiveLasers.Count; ++i)
                m_ActiveLasers[i].ExtendByDuration(duration);
        }

        public void KillLaser() {
            for (int i = 0; i < m_ActiveLasers.Count; ++i)
                m_ActiveLasers[i].Kill();
        }

        public void SetFiringLocation(Transform location) {
            m_FiringLocation = location;
        }

        public void StartLaserFiring() {
            // Only the row count changes, so later shots read just RowAngles[0] of the existing
            // array.
            m_CurrentFiringData.Rows = 1;
        }

        [ContextMenu("VFire")]
        public void SetToTriShotFiring(){
            // Rows below three are tripled. One row becomes three rows at 25, 0 and -25 degrees.
            // Two rows become six straight rows, because the angle branches only apply when the
            // result is at most three. Zero rows stay zero. With three or more rows, only the flag
            // is set.
            m_IsTrishotFiring = true;
                    
            if (m_CurrentFiringData.Rows < NUMBER_OF_TRISHOT_ROWS){
                m_CurrentFiringData.Rows *= NUMBER_OF_TRISHOT_ROWS;
                m_CurrentFiringData.RowAngles = new float[m_CurrentFiringData.Rows];
                for (int i = 0; i < m_CurrentFiringData.Rows; i++){
                    if (i == 0 && m_CurrentFiringData.Rows <= NUMBER_OF_TRISHOT_ROWS){
                        m_CurrentFiringData.RowAngles[i] = VFIRING_ANGLE_DEGREES;
                    }
                    else if (i == m_CurrentFiringData.Rows - 1 && m_CurrentFiringData.Rows <= NUMBER_OF_TRISHOT_ROWS) {
                        m_CurrentFiringData.RowAngles[i] = -VFIRING_ANGLE_DEGREES;
                    }
                    else{
                        m_CurrentFiringData.RowAngles[i] = 0f;
                    }
                }
            }
        }

        public void EndTriShotFiring(){
            // Acts only after SetToTriShotFiring. Three or more rows are divided by three with
            // integer division, so 3 gives 1, 6 gives 2 and 4 gives 1. Fewer rows are kept as they
            // are, and every angle becomes straight.
            if (m_IsTrishotFiring) {
                m_IsTrishotFiring = false;
                int startingRow = m_CurrentFiringData.Rows;
                if (m_CurrentFiringData.Rows >= NUMBER_OF_TRISHOT_ROWS){
                    startingRow /= NUMBER_OF_TRISHOT_ROWS;
                }

                float[] rowAngles = new float[startingRow];
                for (int i = 0; i < rowAngles.Length; i++){
                    rowAngles[i] = 0f;
                }
                m_CurrentFiringData.Rows = rowAngles.Length;
                m_CurrentFiringData.RowAngles = rowAngles;
            }
        }
        public void BoostFiringDamage(int rows){
            // Counts rows with angle zero first. With none, including when there are zero rows,
            // nothing changes. The loop needs RowAngles to hold at least Rows entries.
            int straightRows = 0;
            for (int i = 0; i < m_CurrentFiringData.Rows; i++){
                if (m_CurrentFiringData.RowAngles[i] == 0f){
                    straightRows++;
                }
            }
            
            if (straightRows == 0){ return; }

            // Multiplies the row count and makes every row straight with a gap of one. For
            // example, a three-row tri-shot boosted with rows = 2 becomes six parallel rows and
            // loses its tilt.
            int startingRow = m_CurrentFiringData.Rows * rows;

            float[] rowAngles = new float[startingRow];
            for (int i = 0; i < rowAngles.Length; i++){
                rowAngles[i] = 0f;
            }
            m_CurrentFiringData.Rows = rowAngles.Length;
            m_CurrentFiringData.RowAngles = rowAngles;
            m_CurrentFiringData.GapBetweenBullets = 1;
        }

        public void EndBoostFiringDamage(){
            // Rebuilds the rows from the count of straight rows, halving it with a floor of one.
            int straightRows = 0;           
            bool wasVFiring = false;
            for (int i = 0; i < m_CurrentFiringData.Rows; i++){
                if (m_CurrentFiringData.RowAngles[i] == 0f){
                    straightRows++;
                }
                else if(m_CurrentFiringData.RowAngles[i] != 0f){
                    wasVFiring = true;
                }
            }
            
            if (straightRows == 0){ return; }
            // The boost straightens every row, so while tri-shot is active, more than two straight
            // rows are taken as a former V spread.
            if (m_IsTrishotFiring && straightRows > 2){
                wasVFiring = true;
            }

            // Example: a three-row tri-shot boosted by two gives six straight rows, and six halves
            // here to three rows at 25, 0 and -25 degrees. Without tri-shot, four straight rows
            // become two straight rows. With a single resulting row in V mode, the first branch
            // wins and that row tilts by 25.
            int startingRow = Mathf.Max(1, straightRows/2);
            float[] rowAngles = new float[startingRow];
            for (int i = 0; i < rowAngles.Length; i++){
                if (wasVFiring && i == 0){
                    rowAngles[i] = VFIRING_ANGLE_DEGREES;
                }
                else if (wasVFiring && i == rowAngles.Length-1){
                    rowAngles[i] = -VFIRING_ANGLE_DEGREES;
                }
                else{
                    rowAngles[i] = 0f;
                }
            }
            m_CurrentFiringData.Rows = rowAngles.Length;
            m_CurrentFiringData.RowAngles = rowAngles;
            m_CurrentFiringData.GapBetweenBullets = 0;
        }

        [ContextMenu("Reset Firing")]
        public virtual void ResetFiringData() {
            // Struct assignment copies the fields, but RowAngles still refers to the same array as
            // m_StartFiringData until it is replaced. Writing into its elements would therefore
            // change the base too.
            m_CurrentFiringData = m_StartFiringData;

            // Lasers that are already alive take the restored damage and the primary visual.
            foreach (LaserComponent laser in m_ActiveLasers) {
                laser.Damage = m_CurrentFiringData.Damage;
                laser.SwitchToPrimaryVisual();
            }

            if (string.IsNullOrEmpty(m_CurrentFiringData.ProjectilePrefab)) {
                m_CurrentFiringData.ProjectilePrefab = DEFAULT_BULLET_PREFAB;
                Debudge.LogWarning(FIRING_COMPONENT_TAG, string.Format("Projectile prefab path is null or Empty."));
            }
            // A missing or mis-sized angle array is replaced by Rows straight angles, so FireRow
            // can index every row.
            if (m_CurrentFiringData.RowAngles == null || m_CurrentFiringData.Rows != m_CurrentFiringData.RowAngles.Length) {
                Debudge.LogWarning(FIRING_COMPONENT_TAG, string.Format("Firing component has different counts of rows and angles. Angles will be set to default."));
                float[] rowAngles = new float[m_CurrentFiringData.Rows];
                for (int i = 0; i < rowAngles.Length; ++i)
                    rowAngles[i] = 0f;
                m_CurrentFiringData.RowAngles = rowAngles;
            }
        }

        public void StartBoostLaserDamage() {
            // Each start doubles and each end halves, so the calls must pair: two starts without
            // an end leave four times the damage.
            m_CurrentFiringData.Damage *= 2f;
            foreach (LaserComponent laser in m_ActiveLasers) {
                laser.Damage = m_CurrentFiringData.Damage;
                laser.SwitchToSecondaryVisual();
            }

            m_ActiveLasers.ForEach(lc => lc.Damage = m_CurrentFiringData.Damage);
        }

        public void EndBoostLaserDamage() {
            // Halving undoes exactly one StartBoostLaserDamage and returns live lasers to the
            // primary visual.
            m_CurrentFiringData.Damage /= 2f;
            foreach (LaserComponent laser in m_ActiveLasers) {
                laser.Damage = m_CurrentFiringData.Damage;
                laser.SwitchToPrimaryVisual();
            }
        }

        public void AddColliderToIgnoreCollision(Collider2D collider) {
            m_CollidersToIgnoreCollisionsWith.Add(collider);
        }

        public void RemoveColliderToIgnoreCollision(Collider2D collider) {
            m_CollidersToIgnoreCollisionsWith.Remove(collider);
        }

        protected virtual void UpdateFiring(float deltatime) {
            // Accumulator timing fires at most one shot per call and keeps the leftover time.
            // Example: with a 0.5 cooldown, 0.02 left and a 0.05 step, the value becomes -0.03,
            // then 0.47 after adding the cooldown, so the shot fires with 0.03 s latency.
            m_NextBullet -= deltatime;
            if (m_NextBullet <= 0f) {
                // The player's vertical speed is sampled before firing, so the latency shift and
                // the subclass projectile speed both use it.
                if (m_PlayerMovementController != null) {
                    m_MovingSpeed = m_PlayerMovementController.VerticalSpeed;
                }
                m_NextBullet += m_CurrentFiringData.Cooldown;
                Fire(m_CurrentFiringData.Cooldown - m_NextBullet);
            }
        }


        protected virtual void Fire(float shotLatency = 0f) {
            // An inactive object fires nothing, including on ForceFire.
            if (gameObject.activeSelf) {
                if (AlternateBetweenFiringPositions) {
                    Transform firingLocation = null;

                    if (m_FiringLocations.Count > 0) {
                        if (m_CurrentFiringLocationIndex >= m_FiringLocations.Count)
                            m_CurrentFiringLocationIndex = 0;

                        firingLocation = m_FiringLocations[m_CurrentFiringLocationIndex];
                        m_CurrentFiringLocationIndex++;
                    } else {
                        firingLocation = m_FiringLocation;
                    }

                    ShootFiringLocation(firingLocation, shotLatency);
                } else {
                    // Otherwise every listed location fires a full volley, falling back to the
                    // single location when the list is empty.
                    if (m_FiringLocations.Count > 0) {
                        for (int i = 0; i != m_FiringLocations.Count; i++) {
                            ShootFiringLocation(m_FiringLocations[i], shotLatency);
                        }
                    } else {
                        ShootFiringLocation(m_FiringLocation, shotLatency);
                    }
                }
            }
        }

        protected void ShootFiringLocation(Transform firingLocation, float shotLatency = 0f) { 
            // Starts half the spread to the left so the rows centre on the location. For example,
            // three rows with gap 1 start at -1 along right, and FireRow's per-row steps place
            // them at -1, 0 and +1.
            m_CenterOffset = -firingLocation.right * (m_CurrentFiringData.Rows - 1) * m_CurrentFiringData.GapBetweenBullets/2;

            if (shotLatency > 0f) {
                // Moves a late shot forward along up by the distance it would already have
                // travelled at projectile plus vehicle speed.
                m_CenterOffset += firingLocation.up * (m_CurrentFiringData.Speed + m_MovingSpeed) * shotLatency;
            }

            if (m_AlternateBetweenRows && m_CurrentFiringData.Rows > 0) {
                // Fires one row per call. This adds max(0, k-1) gaps, and FireRow adds one more
                // for k above zero, so row k lands k gaps from the start, the same as in a full
                // volley.
                m_CenterOffset += firingLocation.right * m_CurrentFiringData.GapBetweenBullets * Mathf.Max(0, m_NextRowToFire - 1);
                FireRow(m_NextRowToFire, firingLocation);
                m_NextRowToFire++;
                if (m_NextRowToFire >= m_CurrentFiringData.Rows) { m_NextRowToFire = 0; }
            }
            else {
                if(m_IsTrishotFiring && m_TriShotSFXs != null && m_TriShotSFXs.Length > 0){
                    // A random tri-shot clip is played, panned by the location's x.
                    AudioManager.Instance.PlayPaningSFX(m_TriShotSFXs[UnityEngine.Random.Range(0, m_TriShotSFXs.Length)], firingLocation.transform.position.x, 0.1f);
                }
                for (int i = 0; i < m_CurrentFiringData.Rows; i++) {
                    FireRow(i, firingLocation);
                }
            }
        }

        protected void FireRow(int index, Transform firingLocation) {
            GameObject projectile = GetProjectile();
            if (projectile != null) {
                if (index > 0) {
                    // Each row after the first steps one gap to the right. The offset persists
                    // across calls, so positions are right only when rows come in ascending order
                    // from the start offset.
                    m_CenterOffset += firingLocation.right * m_CurrentFiringData.GapBetweenBullets;
                }

                projectile.transform.position = firingLocation.position + m_CenterOffset;
                projectile.transform.up = firingLocation.up;
                // Sets z to the row angle plus the z that comes from the firing direction.
                // Assigning a vector with only z set clears the x and y rotation.
                projectile.transform.localEulerAngles = (Vector3.forward * (m_CurrentFiringData.RowAngles[index] + projectile.transform.localEulerAngles.z));

                ProjectileComponent component = projectile.GetComponent<ProjectileComponent>();
                // FollowTransform is set before InitProjectile, so subclass initialisation can
                // rely on it.
                component.FollowTransform = firingLocation;
                InitProjectile(component);

                if (component is LaserComponent) {
                    LaserComponent laser = component as LaserComponent;
                    // The laser is tracked until its done event calls LaserDone.
                    laser.OnLaserDone += LaserDone;
                    m_ActiveLasers.Add(laser);
                }

                // When the list is null, no collisions are ignored.
                if (m_CollidersToIgnoreCollisionsWith != null) {
                    for (int i = 0; i != m_CollidersToIgnoreCollisionsWith.Count; ++i) {
                        Physics2D.IgnoreCollision(m_CollidersToIgnoreCollisionsWith[i], component.Collider());
                    }
                }

                // Applies only to non-laser shots with no x or y rotation.
                if (m_TrySpawnCastOnce && !(component is LaserComponent)) { 
                    if (projectile.transform.localEulerAngles.x == 0
                    && projectile.transform.localEulerAngles.y == 0) {
                        // At most four hits are recorded.
                        RaycastHit2D[] tempHits = new RaycastHit2D[4]; 
                        // The box size is the firing location's local x and y, the origin sits
                        // half that height below the location, and the cast distance is the length
                        // of the local position, limited to the Destructible and
                        // IndestructibleWall layers.
                        var size = (Vector2)firingLocation.localPosition;
						var origin = new Vector2(firingLocation.position.x, firingLocation.position.y - size.y * 0.5f);

						int numHits = Physics2D.BoxCastNonAlloc(origin,
                                                                size,
                                                                0,
                                                                Vector2.zero,
                                                                tempHits,
																firingLocation.localPosition.magnitude,
																LayerMask.GetMask(PLAYER_PROJECTILE_LAYERS));

                        if (numHits > 0) {
							for (int i = 0; i < numHits; ++i) {
                                if(tempHits[i].collider == null|| tempHits[i].collider.gameObject == null) {
                                    continue;
                                }
								
                                // Only the first hit with a collider is used. If that collider is
                                // shorter than twice the box height, the projectile moves to the
                                // location's x and to a y where its collider offset point lines up
                                // with the hit object's y, at z zero. A taller hit leaves the
                                // projectile where it is.
                                if (tempHits[i].collider.bounds.size.y < size.y * 2f) {
                                    var collider = component.Collider();
                                    component.transform.position = new Vector3(firingLocation.position.x,
                                                                               tempHits[i].collider.gameObject.transform.position.y + (component.transform.position.y - (collider.transform.position.y + collider.offset.y)),
                                                                               0);
								}
                                break;
							}
						}
					}
				}

                // Called last, after placement, initialisation, laser tracking and collision
                // setup.
                OnProjectileSpawned(component);
            }
            else {
                Debudge.LogWarning("Tried to fire a null projectile !");
            }
        }


        protected void LaserDone(LaserComponent laser) {
            // OnLaserDone is one-shot. It is cleared before it is invoked, so a handler can set a
            // new callback without it being wiped. It fires on the first laser to finish, even if
            // others are still active.
            m_ActiveLasers.Remove(laser);
            if (this.OnLaserDone != null) {
                Action tempFunction = this.OnLaserDone;
                this.OnLaserDone = null;
                tempFunction();
            }
        }
    }
}
