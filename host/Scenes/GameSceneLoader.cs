// The scene "GameScene" as the start loads it. Unity instantiates a scene's objects when the flow loads it; the
// scene is not in this repository, so its objects are built in code (RunScene, as the scene holds them), with the
// run's road: a starting stretch of segments with walls and coins (blank art, the attributes of the entity config).
// Each frame the start then plays the physics the engine would: the bodies move, and each new contact is reported.
using System.Collections.Generic;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameModes;
using TelraTia.BBDrift.GameScene;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BBDrift.Scenes
{
    public class GameSceneLoader
    {
        public const string SCENE = "GameScene";
        public const string WALL = "Prefabs/GameEntities/Obstacles/BreakableWall";
        public const string COIN = "Prefabs/GameEntities/Pickups/SoftCurrencyPickup";
        private const int START_LENGTH_IN_UNITS = 1000;

        private HashSet<(Collider2D, Collider2D)> m_Contacts = new HashSet<(Collider2D, Collider2D)>();
        private readonly Collider2D[] m_Found = new Collider2D[32];

        /// <summary>The run of the loaded game scene; null until the flow loads it.</summary>
        public RunScene Run { get; private set; }

        /// <summary>When the game scene was last loaded, in real time.</summary>
        public float LoadedAt { get; private set; }

        public GameSceneLoader()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (scene.name != SCENE)
            {
                return;
            }
            LoadedAt = Time.unscaledTime;

            var segments = new List<string>();
            foreach (eBiomeId biome in new[] { eBiomeId.CITY, eBiomeId.DIRT })
            {
                // Three lanes: a wall and two coins in each row, the wall in another lane at each row.
                var entities = new List<GameEntityData>();
                for (int row = 0; row < 3; row++)
                {
                    for (int lane = 0; lane < 3; lane++)
                    {
                        entities.Add(Entity(lane == row ? WALL : COIN, lane == row ? "BreakableWall" : null, new Vector3((lane - 1) * 3f, 10f + row * 15f, 0f)));
                    }
                }
                segments.Add("Segments/" + RunScene.Segment("Start_" + biome, eGameModeStateId.STARTING_STATE, biome, 2, entities.ToArray()).name);
            }
            RunScene.EntityPrefab<GameEntityCollidable>(WALL, wall => Collider<BoxCollider2D>(wall).size = new Vector2(2.5f, 1f));
            RunScene.EntityPrefab<SoftCurrencyPickup>(COIN, coin =>
            {
                Collider<CircleCollider2D>(coin).radius = 0.5f;
                PlayerScene.SetField(coin, "m_PickupType", CarUtilities.ePickup.SOFT_CURRENCY_PICKUP);
            });

            // A player past the onboarding: a first loop's death before Megatron replays the run, not the game-over popup.
            SingletonComponent<TelraTia.BBDrift.FTUX.FTUXManager>.Instance.SkipFTUX();
            Run = RunScene.Boot(run =>
            {
                StandIn.RegisterBundleAsset(PlayerScene.BUNDLE, "Bullet", PlayerScene.ProjectilePrefab<ProjectileComponent>(run.PrefabRoot, PlayerScene.BULLET));
                StandIn.RegisterBundleAsset(PlayerScene.BUNDLE, "Missile", PlayerScene.ProjectilePrefab<MissileComponent>(run.PrefabRoot, PlayerScene.MISSILE));
                GameObject explosion = RunScene.ParticlePrefab(run.PrefabRoot, "Explosion");
                ParticleSystem.MainModule burst = explosion.GetComponent<ParticleSystem>().main;
                burst.loop = false;
                burst.duration = 0.5f;
                StandIn.RegisterBundleAsset(PlayerScene.BUNDLE, "Explosion", explosion);
                var effect = run.MainCamera.gameObject.AddComponent<PostProcessEffect>();
                PlayerScene.SetField(effect, "m_Camera", run.MainCamera);
                Prefabs.Fill(effect);
                // The character's data: the car blows up once when it dies.
                run.Car.GetComponentInChildren<PlayerResourcesManager>(true).CharacterResource[0].m_ExplosionPositionsTimes = new[] { new Vector4(0f, 0f, 0f, 0.1f) };
            }, new[] { PlayerScene.BULLET, PlayerScene.MISSILE, PlayerScene.EXPLOSION },
            start => PlayerScene.SetField(start, "m_LengthInUnits", START_LENGTH_IN_UNITS), segments);
            Run.Scene.Root.SetActive(true);
        }

        private static GameEntityData Entity(string id, string attributeId, Vector3 position)
        {
            return new GameEntityData
            {
                m_ID = id,
                m_AttributeID = attributeId,
                transform = new TransformData { localPosition = position, localScale = Vector3.one },
            };
        }

        private static T Collider<T>(GameEntityCollidable entity) where T : Collider2D
        {
            T collider = entity.gameObject.AddComponent<T>();
            collider.isTrigger = true;
            PlayerScene.SetField(entity, "m_Collider", collider);
            return collider;
        }

        /// <summary>
        /// A frame of the run with the finger held at <paramref name="steerX"/> of the screen's width, or lifted (null),
        /// and a tap's finger, if given: the bodies move, and the contacts that began in it are reported to both sides.
        /// </summary>
        public void Drive(float? steerX, float deltaTime, Touch? tap = null)
        {
            Run.Drive(1, deltaTime, steerX, tap);

            var contacts = new HashSet<(Collider2D, Collider2D)>();
            foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>())
            {
                foreach (Collider2D collider in body.GetComponentsInChildren<Collider2D>())
                {
                    int count = collider.attachedRigidbody == body ? collider.GetContacts(m_Found) : 0;
                    for (int i = 0; i < count; i++)
                    {
                        Collider2D other = m_Found[i];
                        var pair = collider.GetInstanceID() < other.GetInstanceID() ? (collider, other) : (other, collider);
                        if (contacts.Add(pair) && !m_Contacts.Contains(pair))
                        {
                            if (collider.isTrigger || other.isTrigger)
                            {
                                Run.Touch(collider, other);
                            }
                            else
                            {
                                Run.Collide(collider, other);
                            }
                        }
                    }
                }
            }
            m_Contacts = contacts;
        }
    }
}
