/*
 * Collects 2D trigger and collision events reported by colliders during physics, pairs each event
 * with the matching report from the other side, and then runs one gameplay handler per confirmed
 * pair. Add*2D calls fill m_InteractionPairs through AddPair. LateFixedUpdateCollisionMediator
 * keeps only pairs that both sides reported, sorts them by a priority list and then by interaction
 * type, and looks up each handler by a hash built from the two collider types and the interaction
 * type. FixedUpdateCollisionMediator returns every pair to a reuse list and empties the per-type
 * lists. So the reset must run before a physics step's events arrive, and the dispatch must run
 * after them.
 */
using System;
using System.Collections.Generic;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.ExecutionOrder;
using TelraTia.BBDrift.FTUX;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.GameScene.Health;
using UnityEngine;

/// <summary>
/// This class will handle collisions between kart collisions with traffic cars and obstacles. Player can bump into traffic cars for minor dammage
/// NPC Drivers can bump into player, but cannot "FACE PUNCH" player.
/// </summary>
public class CollisionMediator : SingletonComponent<CollisionMediator>, IOrderableExecution
{
    /// <summary>
    /// Layer name checked with LayerMask.NameToLayer: projectiles on this layer do no health damage
    /// to OBSTACLE colliders and are not destroyed by BULLET_BLOCK colliders.
    /// </summary>
    public const string ENEMY_PROJECTILE_LAYER = "EnemyProjectile";

    public bool IsEnabled
    {
        get { return enabled; }
    }

    public string Name
    {
        get { return gameObject.name; }
    }

    /// <summary>
    /// Minimum absolute horizontal speed the player needs to damage an enemy car by ramming it; it
    /// is 0 until the rammer tutorial flag is set, so before that any sideways speed toward the
    /// enemy counts.
    /// </summary>
    private float PlayerDamageToEnemyHorizontalSpeedThreshold
    {
        get
        {
            if (FTUXManager.Instance.RammerFTUXDone)
            {
                return PLAYER_DAMAGE_TO_ENEMY_HORIZONTAL_SPEED_THRESHOLD;
            }

            return 0f;
        }
    }

    private RoadObjectPool m_RoadObjectPool;

    /// <summary>
    /// Interaction hashes in priority order; SortPairs places pairs whose hash is in this list
    /// first, ordered by their index here.
    /// </summary>
    private List<int> m_InteractionPriorities = new List<int>();
    /// <summary>
    /// Maps an order-independent interaction hash to its handler; Dictionary.Add throws if two
    /// registrations produce the same key, and swapping typeA and typeB gives the same key.
    /// </summary>
    private Dictionary<int, Action<sPair>> m_HandlerFunctionMap = new Dictionary<int, Action<sPair>>();

    private const string COLLISION_PARTICLES_KEY = "Particles/Collision/CarHitParticles1";
    /// <summary>
    /// Absolute value compared against the player's HorizontalSpeed once the tutorial flag is set.
    /// </summary>
    private const float PLAYER_DAMAGE_TO_ENEMY_HORIZONTAL_SPEED_THRESHOLD = 10f;
    /// <summary>
    /// Fraction of the player's box height, measured up from its bottom edge, inside which an enemy
    /// contact damages the player instead of the enemy.
    /// </summary>
    private const float PLAYER_COLLIDER_DAMAGE_LOWER_PERCENTAGE = 0.05f;

    /// <summary>
    /// Per-enum-value string hashes, filled in Initialize; GetHashCode(typeA, typeB, interaction)
    /// reads them, so it returns 0-based garbage until Initialize has run.
    /// </summary>
    private sColliderTypeHashCodes[] m_ColliderTypeHashCodes;
    private sInteractionTypeHashCodes[] m_InteractionTypeHashCodes;

    /// <summary>
    /// One list per interaction type; AddPair indexes this directly, so every eInteractionType
    /// value needs a list created in Initialize or reporting that type throws KeyNotFoundException.
    /// </summary>
    private Dictionary<eInteractionType, List<sPair>> m_InteractionPairs = new Dictionary<eInteractionType, List<sPair>>(new eInteractionTypeComparer());

    /// <summary>
    /// Reused buffer for Collider2D.GetContacts; at most 10 contacting colliders are considered per
    /// projectile, and any beyond that are left out.
    /// </summary>
    private Collider2D[] m_ContactColliders = new Collider2D[10];
    /// <summary>
    /// Per-dispatch cache: for each projectile, the contacted collider chosen as its impact, or
    /// null when none was chosen; it is cleared before each dispatch pass.
    /// </summary>
    private Dictionary<ProjectileComponent, Collider2D> m_LowestProjectileHits = new Dictionary<ProjectileComponent, Collider2D>();

    private List<sPair> m_TempSortedPairsList = new List<sPair>();
    /// <summary>
    /// Reset pair structs kept between steps; AddPair takes from index 0 and only allocates when
    /// this is empty.
    /// </summary>
    private List<sPair> m_sPairPool = new List<sPair>();

    protected override void Initialize()
    {
        base.Initialize();

        // Array to store the HashCodes of each one of the types of colliders.
        eColliderType[] colliderTypes = (eColliderType[])Enum.GetValues(typeof(eColliderType));
        m_ColliderTypeHashCodes = new sColliderTypeHashCodes[colliderTypes.Length];

        for (int i = 0; i < colliderTypes.Length; i++)
        {
            m_ColliderTypeHashCodes[i].ColliderType = colliderTypes[i];
            // Hash of the enum value's name, so renaming a value changes every interaction hash
            // built from it, though the map and priorities are rebuilt from the same names at
            // runtime.
            m_ColliderTypeHashCodes[i].m_HashCode = colliderTypes[i].ToString().GetHashCode();
        }

        // Array to store the HashCodes of each one of the types of interactions.
        eInteractionType[] interactionTypes = (eInteractionType[])Enum.GetValues(typeof(eInteractionType));
        m_InteractionTypeHashCodes = new sInteractionTypeHashCodes[interactionTypes.Length];

        for (int i = 0; i < interactionTypes.Length; i++)
        {
            m_InteractionTypeHashCodes[i].InteractionType = interactionTypes[i];
            m_InteractionTypeHashCodes[i].m_HashCode = interactionTypes[i].ToString().GetHashCode();
        }

        // Add the interactions that we want to enforce the order of execution to the list with the interaction priorities.
        // This interactions will be executed first. Then the rest in no particular order.
        m_InteractionPriorities.Add(GetHashCode(eColliderType.PLAYER_CAR, eColliderType.ENEMY_CAR, eInteractionType.COLLISION_ENTER));
        m_InteractionPriorities.Add(GetHashCode(eColliderType.PLAYER_CAR, eColliderType.TRAFFIC_CAR, eInteractionType.COLLISION_ENTER));
        m_InteractionPriorities.Add(GetHashCode(eColliderType.ENEMY_CAR, eColliderType.TRAFFIC_CAR, eInteractionType.COLLISION_ENTER));

        // Populate the Dictionary where each interaction will call to its callback function.
        m_HandlerFunctionMap.Add(GetHashCode(eColliderType.PLAYER_CAR, eColliderType.ENEMY_CAR, eInteractionType.COLLISION_ENTER), HandlePlayerCarToEnemyCarCollisionEnter);
        m_HandlerFunctionMap.Add(GetHashCode(eColliderType.PLAYER_CAR, eColliderType.TRAFFIC_CAR, eInteractionType.COLLISION_ENTER), HandlePlayerCarToTrafficCarCollisionEnter);
        m_HandlerFunctionMap.Add(GetHashCode(eColliderType.PLAYER_CAR, eColliderType.OBSTACLE, eInteractionType.COLLISION_ENTER), HandlePlayerCarToObstacleCollisionEnter);
        m_HandlerFunctionMap.Add(GetHashCode(eColliderType.PLAYER_CAR, eColliderType.OBSTACLE, eInteractionType.TRIGGER_ENTER), HandlePlayerCarToObstacleTriggerEnter);
        m_HandlerFunctionMap.Add(GetHashCode(eColliderType.OBSTACLE, eColliderType.ENEMY_CAR, eInteractionType.TRIGGER_ENTER), HandleEnemyCarToObstacleTriggerEnter);
        // All projectile and beam hit pairs share one handler, because it works out for itself
        // which side is the projectile.
        m_HandlerFunctionMap.Add(GetHashCode(eColliderType.OBSTACLE, eColliderType.PROJECTILE, eInteractionType.TRIGGER_ENTER), HandleAnyToProjectileTriggerEnterOrStay);
        m_HandlerFunctionMap.Add(GetHashCode(eColliderType.ENEMY_CAR, eColliderType.PROJECTILE, eInteractionType.TRIGGER_ENTER), HandleAnyToProjectileTriggerEnterOrStay);
        m_HandlerFunctionMap.Add(GetHashCode(eColliderType.PLAYER_CAR, eColliderType.PROJECTILE, eInteractionType.TRIGGER_ENTER), HandleAnyToProjectileTriggerEnterOrStay);
        // Projectile beam collisions
        m_HandlerFunctionMap.Add(GetHashCode(eColliderType.OBSTACLE, eColliderType.PROJECTILE_BEAM, eInteractionType.TRIGGER_ENTER), HandleAnyToProjectileTriggerEnterOrStay);
        m_HandlerFunctionMap.Add(GetHashCode(eColliderType.ENEMY_CAR, eColliderType.PROJECTILE_BEAM, eInteractionType.TRIGGER_ENTER), HandleAnyToProjectileTriggerEnterOrStay);
        m_HandlerFunctionMap.Add(GetHashCode(eColliderType.PLAYER_CAR, eColliderType.PROJECTILE_BEAM, eInteractionType.TRIGGER_ENTER), HandleAnyToProjectileTriggerEnterOrStay);
        m_HandlerFunctionMap.Add(GetHashCode(eColliderType.OBSTACLE, eColliderType.PROJECTILE_BEAM, eInteractionType.TRIGGER_STAY), HandleAnyToProjectileTriggerEnterOrStay);
        m_HandlerFunctionMap.Add(GetHashCode(eColliderType.ENEMY_CAR, eColliderType.PROJECTILE_BEAM, eInteractionType.TRIGGER_STAY), HandleAnyToProjectileTriggerEnterOrStay);
        m_HandlerFunctionMap.Add(GetHashCode(eColliderType.PLAYER_CAR, eColliderType.PROJECTILE_BEAM, eInteractionType.TRIGGER_STAY), HandleAnyToProjectileTriggerEnterOrStay);
        // Pickups
        m_HandlerFunctionMap.Add(GetHashCode(eColliderType.PICKUP_COLLECTOR, eColliderType.PICKUP, eInteractionType.TRIGGER_ENTER), HandlePickupCollected);
        m_HandlerFunctionMap.Add(GetHashCode(eColliderType.PLAYER_CAR, eColliderType.PICKUP, eInteractionType.TRIGGER_ENTER), HandledPlayerCarCollectedPickup);
        // Enter state trigger
        m_HandlerFunctionMap.Add(GetHashCode(eColliderType.PLAYER_CAR, eColliderType.STATE_TRIGGER, eInteractionType.TRIGGER_ENTER), HandleAnyStateChangeTriggerEnter);
        // Trigger
        m_HandlerFunctionMap.Add(GetHashCode(eColliderType.PLAYER_CAR, eColliderType.TRIGGER, eInteractionType.TRIGGER_ENTER), HandlePlayerCarTriggerEnter);
        m_HandlerFunctionMap.Add(GetHashCode(eColliderType.PLAYER_CAR, eColliderType.TRIGGER, eInteractionType.TRIGGER_STAY), HandlePlayerCarTriggerStay);
        m_HandlerFunctionMap.Add(GetHashCode(eColliderType.PLAYER_CAR, eColliderType.TRIGGER, eInteractionType.TRIGGER_EXIT), HandlePlayerCarTriggerExit);
        m_HandlerFunctionMap.Add(GetHashCode(eColliderType.ENEMY_CAR, eColliderType.TRIGGER, eInteractionType.TRIGGER_ENTER), HandleEnemyTriggerZoneTriggerEnter);

        // Projectiles Versus Bullet Blocks
        m_HandlerFunctionMap.Add(GetHashCode(eColliderType.PROJECTILE, eColliderType.BULLET_BLOCK, eInteractionType.TRIGGER_ENTER), HandleBulletToBulletBlock);
        m_HandlerFunctionMap.Add(GetHashCode(eColliderType.PROJECTILE_BEAM, eColliderType.BULLET_BLOCK, eInteractionType.TRIGGER_ENTER), HandleBulletToBulletBlock);

        // We need to initialize this Dictionary manually because Start() isn't called at the beginning of the frame.
        m_InteractionPairs[eInteractionType.TRIGGER_ENTER] = new List<sPair>();
        m_InteractionPairs[eInteractionType.TRIGGER_STAY] = new List<sPair>();
        m_InteractionPairs[eInteractionType.TRIGGER_EXIT] = new List<sPair>();
        m_InteractionPairs[eInteractionType.COLLISION_ENTER] = new List<sPair>();
        m_InteractionPairs[eInteractionType.COLLISION_STAY] = new List<sPair>();
        m_InteractionPairs[eInteractionType.COLLISION_EXIT] = new List<sPair>();

        // SpawnCollisionSparks takes particle objects from this pool, so the service must be
        // registered before Initialize runs.
        m_RoadObjectPool = InGameServiceLocator.Instance.GetService<RoadObjectPool>();
    }

    public void OnStart()
    {

    }

    public void OnAwake()
    {

    }

    public void OnUpdate()
    {

    }

    public void OnLateUpdate()
    {

    }

    public void OnFixedUpdate()
    {

    }

    public void OnPhysicsUpdate()
    {
        // Empties the lists and returns their pairs to the reuse list before this step's physics
        // callbacks start adding new ones.
        FixedUpdateCollisionMediator();
    }

    public void OnLateFixedUpdate()
    {

    }

    public void OnLatePhysicsUpdate()
    {
        // Dispatches the pairs gathered during this physics step.
        LateFixedUpdateCollisionMediator();
    }

    /// <summary>
    /// Every pair is reset and moved to m_sPairPool, and each per-type list ends up empty. Without
    /// this, the pairs already dispatched would be dispatched again on the next pass, and unpaired
    /// entries would keep matching later reports.
    /// </summary>
    public void FixedUpdateCollisionMediator()
    {
        // At the end of FixedUpdate we clear the InteractionPair so the Mediator gets fresh data next frame.
        foreach (eInteractionType interactionType in m_InteractionPairs.Keys)
        {
            List<sPair> pairs = m_InteractionPairs[interactionType];

            for (int i = 0; i < pairs.Count; i++)
            {
                sPair pair = pairs[i];
                // sPair is a struct, so the reset copy has to be written back into the list.
                pair.Reset();
                pairs[i] = pair;
            }

            m_sPairPool.AddRange(pairs);
            pairs.Clear();
        }
    }

    /// <summary>
    /// Pairs still stay in m_InteractionPairs after this runs; only FixedUpdateCollisionMediator
    /// removes them.
    /// </summary>
    public void LateFixedUpdateCollisionMediator()
    {
        // At the end of FixedUpdate all the collisions have been registered and we can start processing them
        // We will update all the interactions at the end of fixed update so the script that enabled/disable colliders (like CollisionManager) don't interfere with the mediator.
        m_TempSortedPairsList.Clear();

        // Create the list of all pairs we're going to process
        foreach (List<sPair> pairs in m_InteractionPairs.Values)
        {
            for (int i = 0; i < pairs.Count; i++)
            {
                // HasPair is set only when the other collider reported the same interaction in
                // reverse, so one-sided reports are logged and skipped.
                if (pairs[i].HasPair == true)
                {
                    m_TempSortedPairsList.Add(pairs[i]);
                }
                else
                {
                    Debudge.LogWarningFormat(GetType().Name, "Unpaired {0} event between {1} and {2}", pairs[i].InteractionType, pairs[i].ColliderA, pairs[i].ColliderB);
                }
            }
        }

        // Cleared per pass so each projectile's impact collider is worked out afresh from its
        // current contacts.
        m_LowestProjectileHits.Clear();

        // Sort the list based on the interactions priorities
        m_TempSortedPairsList.Sort(SortPairs);

        // Go through the list of interactions and call its handler
        for (int j = 0; j < m_TempSortedPairsList.Count; j++)
        {
            int interactionHash = m_TempSortedPairsList[j].GetHashCode();

            // Pairs with no registered handler, such as any COLLISION_STAY or COLLISION_EXIT pair,
            // are ignored.
            if (m_HandlerFunctionMap.ContainsKey(interactionHash))
            {
                m_HandlerFunctionMap[interactionHash].Invoke(m_TempSortedPairsList[j]);
            }
        }
    }

    /// <summary>
    /// Each side's collider reports its own event, with itself as source; both reports are needed
    /// before the pair is handled. GetComponentInParent finds the handler on the collider's object
    /// or an ancestor.
    /// </summary>
    public void AddTriggerEnter2D(Collider2D sourceCollider, Collider2D otherCollider)
    {
        ICollisionHandler sourceHandler = sourceCollider.GetComponentInParent<ICollisionHandler>();
        ICollisionHandler incomingHandler = otherCollider.GetComponentInParent<ICollisionHandler>();

        AddPair(sourceHandler, incomingHandler, eInteractionType.TRIGGER_ENTER);
    }

    public void AddTriggerStay2D(Collider2D sourceCollider, Collider2D otherCollider)
    {
        ICollisionHandler sourceHandler = sourceCollider.GetComponentInParent<ICollisionHandler>();
        ICollisionHandler incomingHandler = otherCollider.GetComponentInParent<ICollisionHandler>();

        AddPair(sourceHandler, incomingHandler, eInteractionType.TRIGGER_STAY);
    }

    public void AddTriggerExit2D(Collider2D sourceCollider, Collider2D otherCollider)
    {
        ICollisionHandler sourceHandler = sourceCollider.GetComponentInParent<ICollisionHandler>();
        ICollisionHandler incomingHandler = otherCollider.GetComponentInParent<ICollisionHandler>();

        AddPair(sourceHandler, incomingHandler, eInteractionType.TRIGGER_EXIT);
    }

    public void AddCollisionEnter2D(Collision2D collisionInfo)
    {
        // In Unity's Collision2D, otherCollider is the collider of the object receiving the
        // callback and collider is the one it hit, so the source is again the reporting side.
        ICollisionHandler sourceHandler = collisionInfo.otherCollider.GetComponentInParent<ICollisionHandler>();
        ICollisionHandler incomingHandler = collisionInfo.collider.GetComponentInParent<ICollisionHandler>();

        AddPair(sourceHandler, incomingHandler, eInteractionType.COLLISION_ENTER, collisionInfo);
    }

    public void AddCollisionStay2D(Collision2D collisionInfo)
    {
        ICollisionHandler sourceHandler = collisionInfo.otherCollider.GetComponentInParent<ICollisionHandler>();
        ICollisionHandler incomingHandler = collisionInfo.collider.GetComponentInParent<ICollisionHandler>();

        AddPair(sourceHandler, incomingHandler, eInteractionType.COLLISION_STAY, collisionInfo);
    }

    public void AddCollisionExit2D(Collision2D collisionInfo)
    {
        ICollisionHandler sourceHandler = collisionInfo.otherCollider.GetComponentInParent<ICollisionHandler>();
        ICollisionHandler incomingHandler = collisionInfo.collider.GetComponentInParent<ICollisionHandler>();

        AddPair(sourceHandler, incomingHandler, eInteractionType.COLLISION_EXIT, collisionInfo);
    }

    /// <summary>
    /// Sums the name hashes of every collider type equal to typeA or typeB, then adds the
    /// interaction's name hash. The sum makes (A, B) and (B, A) give the same key. A pair of two
    /// identical types adds that type's hash once, because each enum value is visited once.
    /// </summary>
    public int GetHashCode(eColliderType typeA, eColliderType typeB, eInteractionType interaction)
    {
        int hash = 0;

        for (int i = 0; i < m_ColliderTypeHashCodes.Length; i++)
        {
            // For example, with PLAYER_CAR and OBSTACLE, two of the enum entries match and both
            // hashes are added, whatever order the arguments come in.
            if (m_ColliderTypeHashCodes[i].ColliderType == typeA || m_ColliderTypeHashCodes[i].ColliderType == typeB)
            {
                hash += m_ColliderTypeHashCodes[i].m_HashCode;
            }
        }

        for (int i = 0; i < m_InteractionTypeHashCodes.Length; i++)
        {
            if (m_InteractionTypeHashCodes[i].InteractionType == interaction)
            {
                hash += m_InteractionTypeHashCodes[i].m_HashCode;
                break;
            }
        }

        return hash;
    }

    // Find and matching collider pair or create a new pair and add it to the Mediator.
    private void AddPair(ICollisionHandler sourceHandler, ICollisionHandler incomingHandler, eInteractionType interactionType, Collision2D collisionInfo = null)
    {
        // Pairs are matched only within the list of the same interaction type.
        List<sPair> listPair = m_InteractionPairs[interactionType];

        // A match is a pair that the other side reported with source and incoming swapped. A
        // second report in the same direction does not match, and adds a separate entry instead.
        int foundIndex = listPair.FindIndex(x => (x.ColliderA == incomingHandler && x.ColliderB == sourceHandler));

        if (foundIndex != -1)
        {
            sPair pair = listPair[foundIndex];
            // The first report's Collision2D is kept; the matching report's collisionInfo is
            // dropped.
            pair.HasPair = true;
            listPair[foundIndex] = pair;
        }
        else if (sourceHandler != null && incomingHandler != null)
        {
            // Reports where either side has no ICollisionHandler are dropped without creating a
            // pair.
            if (m_sPairPool.Count == 0)
            {
                m_sPairPool.Add(new sPair());
            }
            sPair pair = m_sPairPool[0];
            m_sPairPool.RemoveAt(0);
            // ColliderA is always the side that reported first; handlers use ColliderType() to
            // work out roles rather than relying on A or B.
            pair.Initialize(sourceHandler, incomingHandler, collisionInfo, interactionType, this);
            listPair.Add(pair);
        }
    }

    /// <summary>
    /// Decides which car is damaged from where the contact sits on the player's box collider and
    /// how the player is moving sideways. The player collider must be a BoxCollider2D, and the pair
    /// must come from a collision event so that CollisionInfo is set.
    /// </summary>
    private void HandlePlayerCarToEnemyCarCollisionEnter(sPair pair)
    {
        // Check to make sure we have contacts to use, otherwise bail
        if (pair.CollisionInfo.contacts.Length == 0)
        {
            Debug.LogWarning("Collision between player and enemy car with NO contacts!");
            return;
        }

        // Picks the handler whose type matches and falls back to ColliderB, so a pair of two
        // PLAYER_CAR handlers would resolve both roles to the same side.
        ICollisionHandler playerHandler = (pair.ColliderA.ColliderType() == eColliderType.PLAYER_CAR ? pair.ColliderA : pair.ColliderB);
        ICollisionHandler enemyHandler = (pair.ColliderA.ColliderType() == eColliderType.ENEMY_CAR ? pair.ColliderA : pair.ColliderB);

        // Logic for no damage
        BoxCollider2D playerCollider = playerHandler.Collider() as BoxCollider2D;

        // Contact point in the player's local space; subtracting the box's local bottom edge
        // (offset.y − size.y/2) leaves its height above the bottom edge. For example, with
        // offset.y 0 and size.y 4 the bottom is −2, so a contact at local y −1.9 gives 0.1.
        float localPosition = playerCollider.transform.InverseTransformPoint(pair.CollisionInfo.contacts[0].point).y;
        localPosition -= playerCollider.offset.y - (playerCollider.size.y / 2);

        // The height is compared against 5% of the box height, 0.2 for size.y 4, so a contact at
        // 0.1 falls in the else branch and the player is hurt.
        bool doDamage = localPosition > (playerCollider.size.y * PLAYER_COLLIDER_DAMAGE_LOWER_PERCENTAGE);
        if (doDamage)
        {
            float playerHorizontalSpeed = playerHandler.GameObject().GetComponent<PlayerMovementController>().HorizontalSpeed;
            float collisionDirection = (enemyHandler.GameObject().transform.position.x - playerHandler.GameObject().transform.position.x);
            // The enemy is hurt only when the player moves sideways faster than the threshold and
            // toward the enemy. For example, a speed of −12 with the enemy further left gives a
            // negative direction, a positive product and |−12| > 10. Otherwise neither car gets a
            // collision call, but sparks still spawn.
            if (Mathf.Abs(playerHorizontalSpeed) > PlayerDamageToEnemyHorizontalSpeedThreshold &&
                collisionDirection * playerHorizontalSpeed > 0)
            {
                enemyHandler.DoCollisionEnter(playerHandler, pair.CollisionInfo);
                playerHandler.DoCollisionEnterNoDamage(enemyHandler, pair.CollisionInfo);
            }
        }
        else
        {
            // A contact near the bottom of the player's box damages the player, while the enemy
            // receives only the no-damage notification.
            playerHandler.DoCollisionEnter(enemyHandler, pair.CollisionInfo);
            enemyHandler.DoCollisionEnterNoDamage(playerHandler, pair.CollisionInfo);
        }

        // Spawn the particles that indicate a collision
        SpawnCollisionSparks(pair, playerHandler.Collider().transform);
    }

    /// <summary>
    /// Both sides get DoTriggerEnter even though this is a collision event. Sparks attach to the
    /// player's collider, and the player then takes damage from the traffic car.
    /// </summary>
    private void HandlePlayerCarToTrafficCarCollisionEnter(sPair pair)
    {
        pair.ColliderA.DoTriggerEnter(pair.ColliderB);
        pair.ColliderB.DoTriggerEnter(pair.ColliderA);

        Transform parent = null;

        // The first collider is treated as the player unless its type says otherwise.
        if (pair.ColliderA.ColliderType() != eColliderType.PLAYER_CAR)
        {
            parent = pair.ColliderB.Collider().transform;
        }
        else
        {
            parent = pair.ColliderA.Collider().transform;
        }

        SpawnCollisionSparks(pair, parent);

        // Called in both orders because ObstacleHurtPlayer acts only when its first argument is
        // the player, whichever side that is in the pair.
        ObstacleHurtPlayer(pair.ColliderA, pair.ColliderB);
        ObstacleHurtPlayer(pair.ColliderB, pair.ColliderA);
    }

    /// <summary>
    /// Only the obstacle side gets DoCollisionEnter. The player is then damaged and sparks spawn at
    /// the contact, each helper called in both argument orders so that pair orientation does not
    /// matter.
    /// </summary>
    private void HandlePlayerCarToObstacleCollisionEnter(sPair pair)
    {
        if (pair.ColliderA.ColliderType() == eColliderType.OBSTACLE)
        {
            pair.ColliderA.DoCollisionEnter(pair.ColliderB, pair.CollisionInfo);
        }
        else
        {
            pair.ColliderB.DoCollisionEnter(pair.ColliderA, pair.CollisionInfo);
        }

        ObstacleHurtPlayer(pair.ColliderA, pair.ColliderB);
        ObstacleHurtPlayer(pair.ColliderB, pair.ColliderA);

        ObstacleToPlayerEffects(pair.ColliderA, pair.ColliderB, pair);
        ObstacleToPlayerEffects(pair.ColliderB, pair.ColliderA, pair);
    }

    /// <summary>
    /// Trigger version of the obstacle hit: both sides are notified and the player takes the
    /// obstacle's damage, but no sparks spawn.
    /// </summary>
    private void HandlePlayerCarToObstacleTriggerEnter(sPair pair)
    {
        pair.ColliderA.DoTriggerEnter(pair.ColliderB);
        pair.ColliderB.DoTriggerEnter(pair.ColliderA);

        ObstacleHurtPlayer(pair.ColliderA, pair.ColliderB);
        ObstacleHurtPlayer(pair.ColliderB, pair.ColliderA);
    }

    /// <summary>
    /// Notifies both sides only; no damage or effects are applied here.
    /// </summary>
    private void HandleEnemyCarToObstacleTriggerEnter(sPair pair)
    {
        pair.ColliderA.DoTriggerEnter(pair.ColliderB);
        pair.ColliderB.DoTriggerEnter(pair.ColliderA);
    }

    // Damage and shake the player car when it hits an obstacle or a traffic car
    private void ObstacleHurtPlayer(ICollisionHandler playerHandler, ICollisionHandler obstacleHandler)
    {
        // Acts only for a PLAYER_CAR against an OBSTACLE or TRAFFIC_CAR, and reads damage and
        // shake settings from the obstacle's GameEntityCollidable AttributeData.
        if (playerHandler.ColliderType() == eColliderType.PLAYER_CAR)
        {
            if (obstacleHandler.ColliderType() == eColliderType.OBSTACLE || obstacleHandler.ColliderType() == eColliderType.TRAFFIC_CAR)
            {
                // The obstacle handler must also be a GameEntityCollidable; otherwise the cast
                // gives null and the next line throws.
                GameEntityCollidable collidable = obstacleHandler as GameEntityCollidable;

                if (collidable.AttributeData.CollisionShakeCar)
                {
                    collidable.PlayerCar.ShakeCar(0.2f, 1f);
                }

                // ShakeModifier is set on every hit, whether or not the shake itself runs.
                collidable.PlayerCar.ShakeModifier = collidable.AttributeData.CollisionDamageShakeModifier;

                HealthComponent playerHealth = CarUtilities.GetHealthComponent(playerHandler.Collider());
                if (collidable.AttributeData.IsInstaKill)
                {
                    // Insta-kill is done by hitting for exactly the player's current health.
                    playerHealth.Hit(playerHealth.CurrentHealth);
                }
                else
                {
                    playerHealth.Hit(collidable.AttributeData.DamageAmountOnCollision);
                }
            }
        }
    }

    /// <summary>
    /// Sparks come only from OBSTACLE hits here; traffic car sparks are spawned by their own
    /// handler.
    /// </summary>
    private void ObstacleToPlayerEffects(ICollisionHandler playerHandler, ICollisionHandler obstacleHandler, sPair pair)
    {
        if (playerHandler.ColliderType() == eColliderType.PLAYER_CAR && obstacleHandler.ColliderType() == eColliderType.OBSTACLE)
        {
            SpawnCollisionSparks(pair, playerHandler.Collider().transform);
        }
    }

    private void HandleAnyToProjectileTriggerEnterOrStay(sPair pair)
    {
        // Both sides are notified, then damage is tried in both argument orders; only the call
        // whose first argument is a projectile or beam does anything.
        pair.ColliderB.DoTriggerEnter(pair.ColliderA);
        pair.ColliderA.DoTriggerEnter(pair.ColliderB);

        // This will be on any damageable collider
        ProjectileHurtHealthComponent(pair.ColliderA, pair.ColliderB);
        ProjectileHurtHealthComponent(pair.ColliderB, pair.ColliderA);
    }

    /// <summary>
    /// For a projectile touching several colliders in one pass, the first call works out a single
    /// impact collider from its contacts and caches it. Every later pair for that projectile
    /// damages only that collider, unless no impact was chosen, in which case each target it is
    /// paired with is hit.
    /// </summary>
    private void ProjectileHurtHealthComponent(ICollisionHandler projectileHandler, ICollisionHandler damageableHandler)
    {
        if (projectileHandler.ColliderType() == eColliderType.PROJECTILE || projectileHandler.ColliderType() == eColliderType.PROJECTILE_BEAM)
        {
            HealthComponent healthComponent = CarUtilities.GetHealthComponent(damageableHandler.Collider());
            ProjectileComponent projectileComponent = projectileHandler as ProjectileComponent;
            if (projectileComponent != null)
            {
                // Check to see if the projectile is on the enemy projectile layer and the hit object is an obstacle, in which
                // case we want to ignore the hit. This is because otherwise enemy projectiles will hit the road's back wall.
                bool ignoreHit = damageableHandler.ColliderType() == eColliderType.OBSTACLE &&
                    projectileHandler.Collider().gameObject.layer == LayerMask.NameToLayer(ENEMY_PROJECTILE_LAYER);

                // Projectiles don't damage who shot them, so they don't need to check for that
                if (!m_LowestProjectileHits.ContainsKey(projectileComponent))
                {
                    // Marks the projectile as handled for this pass before the search; null means
                    // no impact collider was chosen.
                    m_LowestProjectileHits[projectileComponent] = null;
                    // Find the impact point where the projectile is nearest to the "hit" edge of the projectile (determined by projectile direction)
                    if (projectileComponent.DistanceCollider != null)
                    {
                        // Fills the shared buffer with colliders currently touching the
                        // projectile's collider.
                        int contactorCount = projectileComponent.Collider().GetContacts(m_ContactColliders);
                        if (contactorCount > 0)
                        {
                            Vector2 projectileCenter = projectileComponent.transform.position;
                            // Start value is the offset from the projectile's centre to its
                            // bounds' max corner, projected onto Direction. A contact replaces the
                            // best only if its projection is smaller.
                            float lowestPointDot = Vector2.Dot((Vector2)projectileComponent.Collider().bounds.max - projectileCenter, projectileComponent.Direction);
                            for (int i = 0; i < contactorCount; ++i)
                            {
                                ColliderDistance2D distance = Physics2D.Distance(m_ContactColliders[i], projectileComponent.DistanceCollider);
                                // pointA is the contacted collider's point closest to
                                // DistanceCollider, projected onto Direction from the centre. For
                                // example, with Direction (0,1), bounds max y 0.5 above centre,
                                // and contacts at 0.3 (enemy) and 0.1 (obstacle), the obstacle
                                // wins with 0.1.
                                float thisPointDot = Vector2.Dot(distance.pointA - projectileCenter, projectileComponent.Direction);
                                if (thisPointDot < lowestPointDot)
                                {
                                    lowestPointDot = thisPointDot;
                                    m_LowestProjectileHits[projectileComponent] = m_ContactColliders[i];
                                }
                            }
                            // Moves the projectile along Direction by the winning projection, 0.1
                            // in the example above. If no contact beat the start value, the entry
                            // stays null and the move uses that start value.
                            projectileComponent.transform.position += (Vector3)projectileComponent.Direction * lowestPointDot;
                        }
                    }
                }
                // If the hit we're dealing with is the impact we found earlier, or if there wasn't an impact, then we damage their health component
                if (m_LowestProjectileHits[projectileComponent] == null || m_LowestProjectileHits[projectileComponent] == damageableHandler.Collider())
                {
                    // Enemy-layer projectiles touching an OBSTACLE skip damage but, if they are
                    // PROJECTILE type, still show particles and are destroyed.
                    if (healthComponent != null && !ignoreHit)
                    {
                        healthComponent.Hit(projectileComponent.Damage);
                    }
                    // Visual logic
                    if (projectileHandler.ColliderType() == eColliderType.PROJECTILE)
                    {
                        // Adjust the projectile's position for better particle coverage
                        if (m_LowestProjectileHits[projectileComponent] == null && projectileComponent.DistanceCollider != null)
                        {
                            // Without a chosen impact, the projectile is moved along Direction by
                            // the projection of (its position − the target's closest point to
                            // DistanceCollider).
                            ColliderDistance2D distance = damageableHandler.Collider().Distance(projectileComponent.DistanceCollider);
                            float pointDot = Vector2.Dot(((Vector2)projectileComponent.transform.position) - distance.pointA, projectileComponent.Direction);
                            projectileComponent.transform.position += (Vector3)projectileComponent.Direction * pointDot;
                        }
                        // Only PROJECTILE type is destroyed on a hit; PROJECTILE_BEAM stays and
                        // keeps hitting through trigger-stay pairs.
                        projectileComponent.ShowDestructionParticles();
                        projectileComponent.DestroyProjectile();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Whichever side is the PICKUP, the other side must be a PickupCollector handler, or the cast
    /// gives null.
    /// </summary>
    private void HandlePickupCollected(sPair pair)
    {
        PickupCollector pickupCollector;
        Pickup pickup;

        if (pair.ColliderA.ColliderType() == eColliderType.PICKUP)
        {
            pickupCollector = pair.ColliderB as PickupCollector;
            pickup = pair.ColliderA as Pickup;
        }
        else
        {
            pickupCollector = pair.ColliderA as PickupCollector;
            pickup = pair.ColliderB as Pickup;
        }

        // The IsPickedUp check stops a pickup already collected, for example by another collector
        // in the same pass, from being collected twice; both sides are still notified.
        if (pickup.IsPickedUp == false)
        {
            pickupCollector.PickedUp(pickup);
        }

        //Do anything else that is needed
        pair.ColliderB.DoTriggerEnter(pair.ColliderA);
        pair.ColliderA.DoTriggerEnter(pair.ColliderB);
    }

    /// <summary>
    /// Here the player car itself touched the pickup, so the PickupCollector is looked up among the
    /// car's child objects rather than cast from the handler.
    /// </summary>
    private void HandledPlayerCarCollectedPickup(sPair pair)
    {
        PickupCollector pickupCollector;
        Pickup pickup;

        if (pair.ColliderA.ColliderType() == eColliderType.PICKUP)
        {
            pickupCollector = pair.ColliderB.GameObject().GetComponentInChildren<PickupCollector>();
            pickup = pair.ColliderA as Pickup;
        }
        else
        {
            pickupCollector = pair.ColliderA.GameObject().GetComponentInChildren<PickupCollector>();
            pickup = pair.ColliderB as Pickup;
        }

        if (pickup.IsPickedUp == false)
        {
            pickupCollector.PickedUp(pickup);
        }

        //Do anything else that is needed
        pair.ColliderB.DoTriggerEnter(pair.ColliderA);
        pair.ColliderA.DoTriggerEnter(pair.ColliderB);
    }

    private void HandleAnyStateChangeTriggerEnter(sPair pair)
    {
        // Only the state trigger side is notified; the player car gets no callback.
        if (pair.ColliderA.ColliderType() == eColliderType.PLAYER_CAR)
        {
            pair.ColliderB.DoTriggerEnter(pair.ColliderA);
        }
        else
        {
            pair.ColliderA.DoTriggerEnter(pair.ColliderB);
        }
    }

    private void HandlePlayerCarTriggerEnter(sPair pair)
    {
        pair.ColliderA.DoTriggerEnter(pair.ColliderB);
        pair.ColliderB.DoTriggerEnter(pair.ColliderA);
    }

    private void HandlePlayerCarTriggerStay(sPair pair)
    {
        pair.ColliderA.DoTriggerStay(pair.ColliderB);
        pair.ColliderB.DoTriggerStay(pair.ColliderA);
    }

    private void HandlePlayerCarTriggerExit(sPair pair)
    {
        pair.ColliderA.DoTriggerExit(pair.ColliderB);
        pair.ColliderB.DoTriggerExit(pair.ColliderA);
    }

    private void HandleEnemyTriggerZoneTriggerEnter(sPair pair)
    {
        // Only the enemy car is notified; the trigger zone side gets no callback.
        if (pair.ColliderA.ColliderType() == eColliderType.ENEMY_CAR)
        {
            pair.ColliderA.DoTriggerEnter(pair.ColliderB);
        }
        else
        {
            pair.ColliderB.DoTriggerEnter(pair.ColliderA);
        }
    }

    // This function will sort the collision interactions. If an interaction contains one of the types specified in InteractionPriorities it will be higher in the list,
    // otherwise its position will depend on the interaction type.
    private int SortPairs(sPair a, sPair b)
    {
        int hashA = a.GetHashCode();
        bool hashAPriority = m_InteractionPriorities.Contains(hashA);
        int hashB = b.GetHashCode();
        bool hashBPriority = m_InteractionPriorities.Contains(hashB);

        if (hashAPriority && hashBPriority)
        {
            // Both are prioritized: order follows their index in m_InteractionPriorities, e.g.
            // player–enemy (0) before player–traffic (1).
            return m_InteractionPriorities.IndexOf(hashA).CompareTo(m_InteractionPriorities.IndexOf(hashB));
        }
        else if (hashAPriority)
        {
            return -1;
        }
        else if (hashBPriority)
        {
            return 1;
        }

        // Non-priority pairs are ordered by eInteractionType value, so TRIGGER_ENTER (0) and
        // COLLISION_ENTER (1) run before exits (2, 3) and stays (4, 5). List.Sort is not stable,
        // so order among equal pairs is not fixed.
        return a.InteractionType.CompareTo(b.InteractionType);
    }

    /// <summary>
    /// Reads pair.CollisionInfo.contacts, so the pair must carry a Collision2D; every caller here
    /// passes a collision-enter pair. If the pool returns null, nothing is spawned.
    /// </summary>
    private void SpawnCollisionSparks(sPair pair, Transform parent = null)
    {
        GameObject particleSysObject = m_RoadObjectPool.GetParticleSystem(COLLISION_PARTICLES_KEY);
        if (particleSysObject != null)
        {
            // Move it to collision point
            Vector3 particlePosition = pair.ColliderA.Collider().transform.position;
            // Falls back to ColliderA's position when the collision has no contacts.
            if (pair.CollisionInfo.contacts != null && pair.CollisionInfo.contacts.Length > 0)
            {
                particlePosition = pair.CollisionInfo.contacts[0].point;
            }
            // The z value is forced to a fixed depth, whatever the source position's z was.
            particlePosition.z = -16;

            particleSysObject.transform.position = particlePosition;
            if (parent != null)
            {
                // Parenting makes the particles follow that transform; with no parent the object
                // keeps its current parent.
                particleSysObject.transform.parent = parent;
            }

            particleSysObject.SetActive(true);
            SelfCleaningParticleSystem particleSystem = particleSysObject.GetComponent<SelfCleaningParticleSystem>();
            particleSystem.Play(COLLISION_PARTICLES_KEY);
        }
    }

    private void HandleBulletToBulletBlock(sPair pair)
    {
        // Either side may be the projectile; the other is the bullet block.
        ProjectileComponent projectileComponent = pair.ColliderA as ProjectileComponent;
        if (projectileComponent == null)
        {
            projectileComponent = pair.ColliderB as ProjectileComponent;
        }

        if (projectileComponent != null)
        {
            // Only non-enemy PROJECTILE objects are destroyed; beams and enemy-layer bullets pass
            // through bullet blocks untouched.
            if (projectileComponent.ColliderType() == eColliderType.PROJECTILE && projectileComponent.gameObject.layer != LayerMask.NameToLayer(ENEMY_PROJECTILE_LAYER))
            {
                projectileComponent.DestroyProjectile();
            }
        }
    }

    /// <summary>
    /// One reported interaction between two handlers, kept by value in lists, so any change must be
    /// written back into the list after copying.
    /// </summary>
    private struct sPair
    {
        /// <summary>
        /// Handler of the collider that reported first.
        /// </summary>
        public ICollisionHandler ColliderA;
        public ICollisionHandler ColliderB;
        public Collision2D CollisionInfo;
        public eInteractionType InteractionType;
        /// <summary>
        /// Set once the other side reports the same interaction with roles swapped.
        /// </summary>
        public bool HasPair;
        /// <summary>
        /// Needed for GetHashCode; it is cleared by Reset, so a pair must go through Initialize
        /// again before it is hashed.
        /// </summary>
        public CollisionMediator Mediator;

        public void Initialize(ICollisionHandler source, ICollisionHandler incoming, Collision2D info, eInteractionType interactionType, CollisionMediator mediator)
        {
            ColliderA = source;
            ColliderB = incoming;
            CollisionInfo = info;
            InteractionType = interactionType;
            // A fresh pair starts unpaired until the matching report arrives.
            HasPair = false;
            Mediator = mediator;
        }

        /// <summary>
        /// InteractionType is left as it is; Initialize overwrites it on reuse.
        /// </summary>
        public void Reset()
        {
            ColliderA = null;
            ColliderB = null;
            CollisionInfo = null;
            HasPair = false;
            Mediator = null;
        }

        public override int GetHashCode()
        {
            // Throws if either handler or Mediator is null, so it is valid only on initialized
            // pairs.
            return Mediator.GetHashCode(ColliderA.ColliderType(), ColliderB.ColliderType(), InteractionType);
        }
    }

    /// <summary>
    /// Compares and hashes eInteractionType keys by their underlying integer value.
    /// </summary>
    private class eInteractionTypeComparer : IEqualityComparer<eInteractionType>
    {
        public bool Equals(eInteractionType x, eInteractionType y)
        {
            return x == y;
        }

        public int GetHashCode(eInteractionType x)
        {
            return (int)x;
        }
    }

    /// <summary>
    /// Value names feed the interaction hashes, so adding a value adds a new name hash without
    /// changing the existing ones.
    /// </summary>
    public enum eColliderType
    {
        PLAYER_CAR,
        ENEMY_CAR,
        TRAFFIC_CAR,
        OBSTACLE,
        PROJECTILE,
        PROJECTILE_BEAM,
        PICKUP,
        STATE_TRIGGER,
        TRIGGER,
        PICKUP_COLLECTOR,
        BULLET_BLOCK
    }

    /// <summary>
    /// The numeric order of these values decides the processing order of non-priority pairs in
    /// SortPairs.
    /// </summary>
    public enum eInteractionType
    {
        TRIGGER_ENTER,
        COLLISION_ENTER,
        TRIGGER_EXIT,
        COLLISION_EXIT,
        TRIGGER_STAY,
        COLLISION_STAY
    }

    /// <summary>
    /// Caches one enum value with the hash of its name; the same layout is used for interaction
    /// types below.
    /// </summary>
    private struct sColliderTypeHashCodes
    {
        public eColliderType ColliderType;
        public int m_HashCode;
    }

    private struct sInteractionTypeHashCodes
    {
        public eInteractionType InteractionType;
        public int m_HashCode;
    }
}
