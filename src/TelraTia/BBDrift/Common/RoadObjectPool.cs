/*
 * Keeps a store of reusable Unity objects, parked inactive and off-screen under this component's
 * transform, so callers can borrow and return them instead of creating and destroying them. Init,
 * run from OnAwake, must come before any other call: it moves this object off-screen, builds the
 * holder children and empty dictionaries, and pre-fills the fixed-type pools. Named pools for
 * projectiles, particles, entities, health bars, pickups and enemy cars are added later by the
 * Create methods, and the Get and Release methods look them up by that same string key. Release
 * methods other than ReleaseSkinnedMesh pass each object through ResetGameObject before returning
 * it, and EmptyAllPools clears every pool and destroys the holders.
 */
using System.Collections.Generic;
using TelraTia.BBDrift.Enemy;
using TelraTia.BBDrift.ExecutionOrder;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.GameScene.Health;
using TelraTia.Patterns.Pooling;
using TelraTia.Patterns.Pooling.Generic;
using UnityEngine;

namespace TelraTia.BBDrift.Common
{
	public class RoadObjectPool : MonoBehaviour, IOrderableExecution
	{
		#region Constants

		/// <summary>
		/// Category label passed as the first argument to each Debudge log call in this class.
		/// </summary>
		private const string OBJECT_POOL_TAG = "OBJECT_POOL";
		/// <summary>
		/// Tag and layer that ResetGameObject restores when its resetLayersAndTags argument is
		/// true.
		/// </summary>
		private const string UNTAGGED = "Untagged";
		private const int DEFAULT_LAYER = 0;

		/// <summary>
		/// Item counts that PreLoadColliders puts into each collider pool during Init.
		/// </summary>
		private const int BOX_2D_INIT_SIZE = 10;
		private const int CIRCLE_2D_INIT_SIZE = 10;
		private const int EDGE_2D_INIT_SIZE = 10;
		private const int POLYGON_2D_INIT_SIZE = 10;

		/// <summary>
		/// Pre-fill counts used by PreLoadAlriLixs and PreLoadRootGameobject.
		/// </summary>
		private const int ALRILIX_INIT_SIZE = 10;
		private const int ROOT_GAMEOBJECT_INIT_SIZE = 20;

		#endregion


		#region Fields
		/// <summary>
		/// Far below and behind the origin. Init moves this object here, so holders and new items
		/// at local zero end up here too; ResetGameObject also sets released objects to this world
		/// position.
		/// </summary>
		private readonly Vector3 OFFSCREEN_POSITION = new Vector3(0, -10000f, -10000f);

		/// <summary>
		/// Fixed-type pools, one per concrete collider type plus AlriLix and bare GameObjects. Each
		/// gets a factory from InitPools that builds one inactive child object.
		/// </summary>
		protected Pool<BoxCollider2D> m_BoxCollider2DPool;
		protected Pool<CircleCollider2D> m_CircleCollider2DPool;
		protected Pool<EdgeCollider2D> m_EdgeCollider2DPool;
		protected Pool<PolygonCollider2D> m_PolygonCollider2DPool;
		protected Pool<AlriLix> m_AlriLixPool;
		protected Pool<GameObject> m_RootGameobjectPool;

		/// <summary>
		/// Keyed pools, added on demand by the Create methods. The key is the name callers later
		/// pass to Get and Release.
		/// </summary>
		protected Dictionary<string, GameObjectPool> m_ProjectilePool;
		protected Dictionary<string, GameObjectPool> m_ParticleSystemPool;
		protected Dictionary<string, GameObjectPool> m_GameObjectPool;
		protected Dictionary<string, ComponentPool<GameEntity>> m_GameEntityPool;
		protected Dictionary<string, ComponentPool<BaseHealthBar>> m_HealthBarPool;
		protected Dictionary<string, ComponentPool<Pickup>> m_PickupPool;
		protected Dictionary<string, ComponentPool<EnemyRammer>> m_EnemyCarPool;
		
		#region Custom Mesh Pools
		/// <summary>
		/// Assigned in the inspector, not built in code. Init disables both and needs them
		/// assigned, and only EmptyAllPools checks them for null.
		/// </summary>
		[SerializeField]
		protected GameObjectPool m_RegularMeshPool;

		[SerializeField]
		protected GameObjectPool m_SkinnedMeshPool;
		#endregion


		/// <summary>
		/// Child objects of this transform that carry the pool components for each keyed category.
		/// One holder is shared by all names in its category, and EmptyAllPools destroys them.
		/// </summary>
		private GameObject m_ProjectilePoolHolder;
		private GameObject m_ParticleSystemPoolHolder;
		private GameObject m_GameObjectPoolHolder;
		private GameObject m_GameEntityPoolHolder;
		private GameObject m_HealthBarPoolHolder;
		private GameObject m_PickupPoolHolder;
		private GameObject m_EnemyCarPoolHolder;

		#endregion


		#region IOrderableExecution

		/// <summary>
		/// Getter-only with no initializer or assignment here, so IsEnabled reads false and Name
		/// reads null.
		/// </summary>
		public bool IsEnabled { get; }
		public string Name { get; }

		public void OnStart()
		{ }

		/// <summary>
		/// The only hook with a body. The execution-order system must call it before any Create,
		/// Get or Release, because the dictionaries stay null until Init runs.
		/// </summary>
		public void OnAwake()
		{
			Init();
		}

		public void OnUpdate()
		{ }

		public void OnLateUpdate()
		{ }

		public void OnFixedUpdate()
		{ }

		public void OnLateFixedUpdate()
		{ }

		public void OnPhysicsUpdate()
		{ }

		public void OnLatePhysicsUpdate()
		{ }

		private void OnDestroy()
		{ }

		#endregion


		#region Public Methods
		/// <summary>
		/// Order matters: InitPools must create the pools and holders before the PreLoad steps fill
		/// them. The two serialized mesh pools are disabled last.
		/// </summary>
		public void Init()
		{
			// Done first so every holder and item later created at local position zero sits
			// off-screen.
			transform.position = OFFSCREEN_POSITION;

			InitPools();
			PreLoadColliders();
			PreLoadAlriLixs();
			PreLoadRootGameobject();

			m_RegularMeshPool.enabled = false;
			m_SkinnedMeshPool.enabled = false;
		}

		/// <summary>
		/// Null checks let this run even before Init. Pools are cleared, but the dictionaries keep
		/// their entries, so only another Init replaces them with empty ones.
		/// </summary>
		public void EmptyAllPools()
		{
			if (m_BoxCollider2DPool != null)
			{
				m_BoxCollider2DPool.Clear();
			}

			if (m_CircleCollider2DPool != null)
			{
				m_CircleCollider2DPool.Clear();
			}

			if (m_EdgeCollider2DPool != null)
			{
				m_EdgeCollider2DPool.Clear();
			}

			if (m_PolygonCollider2DPool != null)
			{
				m_PolygonCollider2DPool.Clear();
			}

			if (m_AlriLixPool != null)
			{
				m_AlriLixPool.Clear();
			}

			if (m_RootGameobjectPool != null)
			{
				m_RootGameobjectPool.Clear();
			}

			if (m_ProjectilePool != null)
			{
				foreach (var pool in m_ProjectilePool)
				{
					pool.Value.Clear();
				}
			}

			if (m_ParticleSystemPool != null)
			{
				foreach (var pool in m_ParticleSystemPool)
				{
					pool.Value.Clear();
				}
			}

			if (m_GameObjectPool != null)
			{
				foreach (var pool in m_GameObjectPool)
				{
					pool.Value.Clear();
				}
			}

			if (m_GameEntityPool != null)
			{
				foreach (var pool in m_GameEntityPool)
				{
					pool.Value.Clear();
				}
			}

			if (m_HealthBarPool != null)
			{
				foreach (var pool in m_HealthBarPool)
				{
					pool.Value.Clear();
				}
			}

			if (m_PickupPool != null)
			{
				foreach (var pool in m_PickupPool)
				{
					pool.Value.Clear();
				}
			}

			if (m_EnemyCarPool != null)
			{
				foreach (var pool in m_EnemyCarPool)
				{
					pool.Value.Clear();
				}
			}

			if (m_RegularMeshPool != null)
			{
				m_RegularMeshPool.Clear();
			}

			if (m_SkinnedMeshPool != null)
			{
				m_SkinnedMeshPool.Clear();
			}

			// Destroying a holder also destroys its child objects and the pool components added to
			// it by the Create methods.
			Destroy(m_HealthBarPoolHolder);
			Destroy(m_PickupPoolHolder);
			Destroy(m_EnemyCarPoolHolder);
			Destroy(m_ProjectilePoolHolder);
			Destroy(m_GameEntityPoolHolder);
			Destroy(m_ParticleSystemPoolHolder);
			Destroy(m_GameObjectPoolHolder);
		}

		/// <summary>
		/// Create-if-absent: a repeat name is ignored even if the prefab or size differs, so the
		/// first call wins. The pool component is added to the shared particle holder, disabled,
		/// and pre-filled with startingPoolSize instances.
		/// </summary>
		public void CreateParticleSystemPool(string name, GameObject prefab, int startingPoolSize = 1)
		{
			if (!m_ParticleSystemPool.ContainsKey(name))
			{
				var newPool = m_ParticleSystemPoolHolder.AddComponent<GameObjectPool>();
				newPool.enabled = false;
				newPool.Prefab = prefab;
				newPool.Fill(startingPoolSize);
				m_ParticleSystemPool.Add(name, newPool);
			}
		}

		/// <summary>
		/// Same pattern as CreateParticleSystemPool, on the GameObject holder and dictionary.
		/// </summary>
		public void CreateGameObjectPool(string name, GameObject prefab, int startingPoolSize = 1)
		{
			if (!m_GameObjectPool.ContainsKey(name))
			{
				var newPool = m_GameObjectPoolHolder.AddComponent<GameObjectPool>();
				newPool.enabled = false;
				newPool.Prefab = prefab;
				newPool.Fill(startingPoolSize);
				m_GameObjectPool.Add(name, newPool);
			}
		}

		/// <summary>
		/// Same pattern, on the projectile holder and dictionary.
		/// </summary>
		public void CreateProjectilePool(string name, GameObject prefab, int startingPoolSize = 1)
		{
			if (!m_ProjectilePool.ContainsKey(name))
			{
				var newPool = m_ProjectilePoolHolder.AddComponent<GameObjectPool>();
				newPool.enabled = false;
				newPool.Prefab = prefab;
				newPool.Fill(startingPoolSize);
				m_ProjectilePool.Add(name, newPool);
			}
		}

		/// <summary>
		/// Entity and pickup names share one namespace, because GetEntity and ReleaseEntity fall
		/// back to pickup pools. A name already used by a pickup pool creates nothing. An existing
		/// entity pool is topped up instead: with CountAll 3 and a request of 5 it fills 2 more,
		/// and with a request of 2 nothing changes.
		/// </summary>
		public void CreateEntityPool(string name, GameObject prefab, int startingPoolSize = 1)
		{
			if (!m_GameEntityPool.ContainsKey(name) && !m_PickupPool.ContainsKey(name))
			{
				// ComponentPoolHolder.Init builds the typed pool on the holder. Unlike the
				// GameObjectPool ones, these pools are not disabled here.
				var newPool = m_GameEntityPoolHolder.AddComponent<ComponentPoolHolder>().Init<GameEntity>();
				newPool.Prefab = prefab;
				newPool.Fill(startingPoolSize);
				m_GameEntityPool.Add(name, newPool);
			}
			else
			if (m_GameEntityPool.ContainsKey(name))
			{
				var existingPool = m_GameEntityPool[name];

				if (existingPool.CountAll < startingPoolSize)
				{
					existingPool.Fill(startingPoolSize - existingPool.CountAll);
				}
			}
		}

		/// <summary>
		/// Create-if-absent, like CreateParticleSystemPool. A repeat name keeps the existing pool
		/// and its size.
		/// </summary>
		public void CreateHealthBarPool(string name, GameObject prefab, int startingPoolSize = 1)
		{
			if (!m_HealthBarPool.ContainsKey(name))
			{
				var newPool = m_HealthBarPoolHolder.AddComponent<ComponentPoolHolder>().Init<BaseHealthBar>();
				newPool.Prefab = prefab;
				newPool.Fill(startingPoolSize);
				m_HealthBarPool.Add(name, newPool);
			}
		}

		/// <summary>
		/// Create-if-absent on the pickup dictionary. This does not check entity names, unlike
		/// CreateEntityPool.
		/// </summary>
		public void CreatePickupPool(string name, GameObject prefab, int startingPoolSize = 1)
		{
			if (!m_PickupPool.ContainsKey(name))
			{
				var newPool = m_PickupPoolHolder.AddComponent<ComponentPoolHolder>().Init<Pickup>();
				newPool.Prefab = prefab;
				newPool.Fill(startingPoolSize);
				m_PickupPool.Add(name, newPool);
			}
		}

		/// <summary>
		/// Create-if-absent on the enemy car dictionary.
		/// </summary>
		public void CreateEnemyCarPool(string name, GameObject prefab, int startingPoolSize = 1)
		{
			if (!m_EnemyCarPool.ContainsKey(name))
			{
				var newPool = m_EnemyCarPoolHolder.AddComponent<ComponentPoolHolder>().Init<EnemyRammer>();
				newPool.Prefab = prefab;
				newPool.Fill(startingPoolSize);
				m_EnemyCarPool.Add(name, newPool);
			}
		}

		/// <summary>
		/// Picks the pool from the collider's runtime type. The reset runs first, so a Collider2D
		/// of any other type is still deactivated and parked here but goes into no pool.
		/// </summary>
		public void ReleaseCollider2D(Collider2D coll)
		{
			if (coll == null)
			{
				return;
			}

			ResetGameObject(coll.gameObject);

			if (coll is BoxCollider2D)
			{
				m_BoxCollider2DPool.Release((BoxCollider2D)coll);
			}
			else
			if (coll is CircleCollider2D)
			{
				m_CircleCollider2DPool.Release((CircleCollider2D)coll);
			}
			else
			if (coll is EdgeCollider2D)
			{
				m_EdgeCollider2DPool.Release((EdgeCollider2D)coll);
			}
			else
			if (coll is PolygonCollider2D)
			{
				m_PolygonCollider2DPool.Release((PolygonCollider2D)coll);
			}
		}

		/// <summary>
		/// Resets tag and layer too. An unknown name is logged as an error, and the already-reset
		/// object goes into no pool.
		/// </summary>
		public void ReleaseParticleSystem(string name, GameObject element)
		{
			if (element == null)
			{
				return;
			}

			ResetGameObject(element);

			if (m_ParticleSystemPool.ContainsKey(name))
			{
				m_ParticleSystemPool[name].Release(element);
			}
			else
			{
				Debudge.LogErrorFormat(OBJECT_POOL_TAG, "Particle System pool: {0} does not exist . Please use CreateParticleSystemPool().",
									   name);
			}
		}

		/// <summary>
		/// Same flow as ReleaseParticleSystem, against the GameObject dictionary.
		/// </summary>
		public void ReleaseGameObject(string name, GameObject element)
		{
			if (element == null)
			{
				return;
			}

			ResetGameObject(element);

			if (m_GameObjectPool.ContainsKey(name))
			{
				m_GameObjectPool[name].Release(element);
			}
			else
			{
				Debudge.LogErrorFormat(OBJECT_POOL_TAG, "GameObject pool: {0} does not exist . Please use CreateParticleSystemPool().",
									   name);
			}
		}

		/// <summary>
		/// Passes false so the projectile keeps its tag and layer. All other reset steps still
		/// apply.
		/// </summary>
		public void ReleaseProjectile(string name, GameObject element)
		{
			if (element == null)
			{
				return;
			}

			ResetGameObject(element, false);

			if (m_ProjectilePool.ContainsKey(name))
			{
				m_ProjectilePool[name].Release(element);
			}
			else
			{
				Debudge.LogErrorFormat(OBJECT_POOL_TAG, "Projectile pool: {0} does not exist . Please use CreateProjectilePool().", name);
			}
		}

		/// <summary>
		/// Looks in entity pools first, then in pickup pools only if the element really is a
		/// Pickup. Pickup converts to GameEntity, as GetEntity's return shows. Tag and layer are
		/// kept.
		/// </summary>
		public void ReleaseEntity(string name, GameEntity element)
		{
			if (element == null)
			{
				return;
			}

			ResetGameObject(element.gameObject, false);

			if (m_GameEntityPool.ContainsKey(name))
			{
				m_GameEntityPool[name].Release(element);
			}
			else
			if (m_PickupPool.ContainsKey(name) && element is Pickup)
			{
				m_PickupPool[name].Release(element as Pickup);
			}
			else
			{
				Debudge.LogErrorFormat(OBJECT_POOL_TAG, "Game Entity pool: {0} does not exist . Please use CreateGameEntityPool().", name);
			}
		}

		/// <summary>
		/// Keeps tag and layer. An unknown name logs an error after the reset.
		/// </summary>
		public void ReleaseHealthBar(string name, BaseHealthBar element)
		{
			if (element == null)
			{
				return;
			}

			ResetGameObject(element.gameObject, false);

			if (m_HealthBarPool.ContainsKey(name))
			{
				m_HealthBarPool[name].Release(element);
			}
			else
			{
				Debudge.LogErrorFormat(OBJECT_POOL_TAG, "HealthBar pool: {0} does not exist . Please use CreateHealthBarPool().", name);
			}
		}

		/// <summary>
		/// Keeps tag and layer, looking only in pickup pools.
		/// </summary>
		public void ReleasePickup(string name, Pickup pickup)
		{
			if (pickup == null)
			{
				return;
			}

			ResetGameObject(pickup.gameObject, false);

			if (m_PickupPool.ContainsKey(name))
			{
				m_PickupPool[name].Release(pickup);
			}
			else
			{
				Debudge.LogError(OBJECT_POOL_TAG, string.Format("Pickup pool: {0} does not exist . Please use CreatePickupPool().", name));
			}
		}

		/// <summary>
		/// Keeps tag and layer, looking only in enemy car pools.
		/// </summary>
		public void ReleaseEnemyCar(string name, EnemyRammer enemyCar)
		{
			if (enemyCar == null)
			{
				return;
			}

			ResetGameObject(enemyCar.gameObject, false);

			if (m_EnemyCarPool.ContainsKey(name))
			{
				m_EnemyCarPool[name].Release(enemyCar);
			}
			else
			{
				Debudge.LogError(OBJECT_POOL_TAG, string.Format("Enemycar pool: {0} does not exist . Please use CreateEnemyCarPool().", name));
			}
		}

		/// <summary>
		/// Full reset, tag and layer included, then back to the single AlriLix pool.
		/// </summary>
		public void ReleaseAlriLix(AlriLix bs)
		{
			if (bs == null)
			{
				return;
			}

			ResetGameObject(bs.gameObject);
			m_AlriLixPool.Release(bs);
		}

		public void ReleaseRootGameobject(GameObject g)
		{
			if (g == null)
			{
				return;
			}

			ResetGameObject(g);
			m_RootGameobjectPool.Release(g);
		}

		/// <summary>
		/// Full reset, then back to the inspector-assigned regular mesh pool.
		/// </summary>
		public void ReleaseRegularMesh(GameObject mesh)
		{
			if (mesh == null)
			{
				return;
			}

			ResetGameObject(mesh);
			m_RegularMeshPool.Release(mesh);
		}

		/// <summary>
		/// Hands the object straight to the pool, with no null check and no ResetGameObject.
		/// </summary>
		public void ReleaseSkinnedMesh(GameObject skinnedMesh)
		{
			m_SkinnedMeshPool.Release(skinnedMesh);
		}

		/// <summary>
		/// Fixed-type getters need no key. Items enter these pools inactive and parented here,
		/// whether freshly built by CreateHolder or reset on release.
		/// </summary>
		public BoxCollider2D GetBoxCollider2D()
		{
			return m_BoxCollider2DPool.Get();
		}

		public EdgeCollider2D GetEdgeCollider2D()
		{
			return m_EdgeCollider2DPool.Get();
		}

		public CircleCollider2D GetCircleCollider2D()
		{
			return m_CircleCollider2DPool.Get();
		}

		public PolygonCollider2D GetPolygonCollider2D()
		{
			return m_PolygonCollider2DPool.Get();
		}

		public AlriLix GetAlriLix()
		{
			return m_AlriLixPool.Get();
		}

		public GameObject GetRootGameObject()
		{
			return m_RootGameobjectPool.Get();
		}

		/// <summary>
		/// For keyed getters, a missing name logs a warning and returns null, so callers must
		/// handle null.
		/// </summary>
		public GameObject GetParticleSystem(string name)
		{
			if (m_ParticleSystemPool.ContainsKey(name))
			{
				return m_ParticleSystemPool[name].Get();
			}
			else
			{
				Debudge.LogWarningFormat(OBJECT_POOL_TAG, "Particle system: {0} not found.", name);
			}

			return null;
		}

		public GameObject GetGameObject(string name)
		{
			if (m_GameObjectPool.ContainsKey(name))
			{
				return m_GameObjectPool[name].Get();
			}
			else
			{
				Debudge.LogWarningFormat(OBJECT_POOL_TAG, "GameObjectPool system: {0} not found.", name);
			}

			return null;
		}

		public GameObject GetProjectile(string name)
		{
			if (m_ProjectilePool.ContainsKey(name))
			{
				return m_ProjectilePool[name].Get();
			}
			else
			{
				Debudge.LogWarningFormat(OBJECT_POOL_TAG, "Projectile: {0} not found.", name);
			}

			return null;
		}

		/// <summary>
		/// Falls back to pickup pools, matching CreateEntityPool's shared namespace, so one name
		/// can reach either kind.
		/// </summary>
		public GameEntity GetEntity(string name)
		{
			if (m_GameEntityPool.ContainsKey(name))
			{
				return m_GameEntityPool[name].Get();
			}
			else
			if (m_PickupPool.ContainsKey(name))
			{
				return m_PickupPool[name].Get();
			}
			else
			{
				Debudge.LogWarningFormat(OBJECT_POOL_TAG, "Game Entity: {0} not found.", name);
			}

			return null;
		}

		/// <summary>
		/// Looks only in health bar pools; the warning text reuses the entity wording.
		/// </summary>
		public BaseHealthBar GetHealthBar(string name)
		{
			if (m_HealthBarPool.ContainsKey(name))
			{
				return m_HealthBarPool[name].Get();
			}
			else
			{
				Debudge.LogWarningFormat(OBJECT_POOL_TAG, "Game Entity: {0} not found.", name);
			}

			return null;
		}

		/// <summary>
		/// Looks only in pickup pools, unlike GetEntity.
		/// </summary>
		public Pickup GetPickup(string name)
		{
			if (m_PickupPool.ContainsKey(name))
			{
				return m_PickupPool[name].Get();
			}
			else
			{
				Debudge.LogWarning(OBJECT_POOL_TAG, string.Format("Game Entity: {0} not found.", name));
			}

			return null;
		}

		public EnemyRammer GetEnemyCar(string name)
		{
			if (m_EnemyCarPool.ContainsKey(name))
			{
				return m_EnemyCarPool[name].Get();
			}
			else
			{
				Debudge.LogWarning(OBJECT_POOL_TAG, string.Format("Enemy Car: {0} not found.", name));
			}

			return null;
		}

		/// <summary>
		/// No key: reads from the inspector-assigned mesh pools directly.
		/// </summary>
		public GameObject GetRegularMesh()
		{
			return m_RegularMeshPool.Get();
		}

		public GameObject GetSkinnedMesh()
		{
			return m_SkinnedMeshPool.Get();
		}

		#endregion


		#region Private Methods

		/// <summary>
		/// Each holder sits at local zero under this transform, which Init has already moved
		/// off-screen.
		/// </summary>
		private void InitPools()
		{
			m_ProjectilePoolHolder = new GameObject("ProjectilePoolHolder");
			m_ProjectilePoolHolder.transform.parent = transform;
			m_ProjectilePoolHolder.transform.localPosition = Vector3.zero;

			m_ParticleSystemPoolHolder = new GameObject("ParticleSystemPoolHolder");
			m_ParticleSystemPoolHolder.transform.parent = transform;
			m_ParticleSystemPoolHolder.transform.localPosition = Vector3.zero;

			m_GameObjectPoolHolder = new GameObject("ParticleSystemPoolHolder");
			m_GameObjectPoolHolder.transform.parent = transform;
			m_GameObjectPoolHolder.transform.localPosition = Vector3.zero;

			m_GameEntityPoolHolder = new GameObject("GameEntityPoolHolder");
			m_GameEntityPoolHolder.transform.parent = transform;
			m_GameEntityPoolHolder.transform.localPosition = Vector3.zero;

			m_HealthBarPoolHolder = new GameObject("HealthBarPoolHolder");
			m_HealthBarPoolHolder.transform.parent = transform;
			m_HealthBarPoolHolder.transform.localPosition = Vector3.zero;

			m_PickupPoolHolder = new GameObject("PickupPoolHolder");
			m_PickupPoolHolder.transform.parent = transform;
			m_PickupPoolHolder.transform.localPosition = Vector3.zero;

			m_EnemyCarPoolHolder = new GameObject("EnemyCarPoolHolder");
			m_EnemyCarPoolHolder.transform.parent = transform;
			m_EnemyCarPoolHolder.transform.localPosition = Vector3.zero;

			// Each Pool gets a factory method from this class that builds one new item as an
			// inactive child.
			m_BoxCollider2DPool = new Pool<BoxCollider2D>(CreateBoxCollider2D);
			m_CircleCollider2DPool = new Pool<CircleCollider2D>(CreateCircleCollider2D);
			m_EdgeCollider2DPool = new Pool<EdgeCollider2D>(CreateEdgeCollider2D);
			m_PolygonCollider2DPool = new Pool<PolygonCollider2D>(CreatePolygonCollider2D);
			m_AlriLixPool = new Pool<AlriLix>(CreateAlriLix);
			m_RootGameobjectPool = new Pool<GameObject>(CreateRoot);

			// Start empty; only the Create methods add entries.
			m_ProjectilePool = new Dictionary<string, GameObjectPool>();
			m_ParticleSystemPool = new Dictionary<string, GameObjectPool>();
			m_GameObjectPool = new Dictionary<string, GameObjectPool>();
			m_GameEntityPool = new Dictionary<string, ComponentPool<GameEntity>>();
			m_HealthBarPool = new Dictionary<string, ComponentPool<BaseHealthBar>>();
			m_PickupPool = new Dictionary<string, ComponentPool<Pickup>>();
			m_EnemyCarPool = new Dictionary<string, ComponentPool<EnemyRammer>>();
		}

		/// <summary>
		/// Fill counts come from the INIT_SIZE constants; there are no keyed pools to pre-fill yet.
		/// </summary>
		private void PreLoadColliders()
		{
			m_BoxCollider2DPool.Fill(BOX_2D_INIT_SIZE);
			m_CircleCollider2DPool.Fill(CIRCLE_2D_INIT_SIZE);
			m_EdgeCollider2DPool.Fill(EDGE_2D_INIT_SIZE);
			m_PolygonCollider2DPool.Fill(POLYGON_2D_INIT_SIZE);
		}

		private void PreLoadAlriLixs()
		{
			m_AlriLixPool.Fill(ALRILIX_INIT_SIZE);
		}

		private void PreLoadRootGameobject()
		{
			m_RootGameobjectPool.Fill(ROOT_GAMEOBJECT_INIT_SIZE);
		}

		/// <summary>
		/// Each collider gets its own inactive GameObject, so ResetGameObject on a released
		/// collider acts on that dedicated object.
		/// </summary>
		private BoxCollider2D CreateBoxCollider2D()
		{
			return CreateHolder("BoxCollider2D").AddComponent<BoxCollider2D>();
		}

		private CircleCollider2D CreateCircleCollider2D()
		{
			return CreateHolder("CircleCollider2D").AddComponent<CircleCollider2D>();
		}

		private EdgeCollider2D CreateEdgeCollider2D()
		{
			return CreateHolder("EdgeCollider2D").AddComponent<EdgeCollider2D>();
		}

		private PolygonCollider2D CreatePolygonCollider2D()
		{
			return CreateHolder("PolygonCollider2D").AddComponent<PolygonCollider2D>();
		}

		private AlriLix CreateAlriLix()
		{
			return CreateHolder("AlriLix").AddComponent<AlriLix>();
		}

		/// <summary>
		/// Root pool items are bare holders with no added component.
		/// </summary>
		private GameObject CreateRoot()
		{
			return CreateHolder("RootGameObject");
		}

		/// <summary>
		/// Starts inactive so fresh items match the state of released ones.
		/// </summary>
		private GameObject CreateHolder(string name)
		{
			var holder = new GameObject(name);
			holder.transform.parent = transform;
			holder.transform.localPosition = Vector3.zero;
			holder.SetActive(false);

			return holder;
		}

		/// <summary>
		/// Reparents before setting the world position, then zeroes local rotation and sets unit
		/// scale relative to this transform. Callers that pass false keep the object's tag and
		/// layer.
		/// </summary>
		private void ResetGameObject(GameObject g, bool resetLayersAndTags = true)
		{
			g.gameObject.SetActive(false);
			g.transform.parent = transform;
			g.transform.position = OFFSCREEN_POSITION;
			g.transform.localEulerAngles = Vector3.zero;
			g.transform.localScale = Vector3.one;

			if (resetLayersAndTags)
			{
				g.tag = UNTAGGED;
				g.layer = DEFAULT_LAYER;
			}
		}

		/// <summary>
		/// Gathers CountAll for the fixed pools, the keyed dictionaries listed below and the mesh
		/// pools, then hands them to ObjectPoolLog for output.
		/// </summary>
		private void LogPoolInfo()
		{
			ObjectPoolLog.Clear();

			ObjectPoolLog.AddLog("m_BoxCollider2DPool", m_BoxCollider2DPool.CountAll);
			ObjectPoolLog.AddLog("m_CircleCollider2DPool", m_CircleCollider2DPool.CountAll);
			ObjectPoolLog.AddLog("m_EdgeCollider2DPool", m_EdgeCollider2DPool.CountAll);
			ObjectPoolLog.AddLog("m_PolygonCollider2DPool", m_PolygonCollider2DPool.CountAll);
			ObjectPoolLog.AddLog("m_AlriLixPool", m_AlriLixPool.CountAll);
			ObjectPoolLog.AddLog("m_RootGameobjectPool", m_RootGameobjectPool.CountAll);

			LogPoolInfo(m_ProjectilePool);
			LogPoolInfo(m_ParticleSystemPool);
			LogPoolInfo(m_GameEntityPool);
			LogPoolInfo(m_HealthBarPool);
			LogPoolInfo(m_PickupPool);

			ObjectPoolLog.AddLog("m_RegularMeshPool", m_RegularMeshPool.CountAll);
			ObjectPoolLog.AddLog("m_SkinnedMeshPool", m_SkinnedMeshPool.CountAll);

			ObjectPoolLog.Output();
		}

		/// <summary>
		/// Overload for GameObjectPool dictionaries, using each key as the log label.
		/// </summary>
		private void LogPoolInfo(Dictionary<string, GameObjectPool> pools)
		{
			foreach (var key in pools.Keys)
			{
				ObjectPoolLog.AddLog(key, pools[key].CountAll);
			}
		}

		/// <summary>
		/// Generic overload for typed component pools, using the same key-as-label scheme.
		/// </summary>
		private void LogPoolInfo<T>(Dictionary<string, ComponentPool<T>> pools) where T : Component
		{
			foreach (var key in pools.Keys)
			{
				ObjectPoolLog.AddLog(key, pools[key].CountAll);
			}
		}

		#endregion

	}
}
