// The scene "GameScene" as the start loads it. Unity instantiates a scene's objects when the flow loads it; the
// scene is not in this repository, so its objects are built in code (GameContent: the run's scene and its content, as
// the scene and its assets hold them). Each frame the start then plays the physics the engine would: the bodies move,
// and each new contact is reported.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BBDrift.Scenes
{
    public class GameSceneLoader
    {
        public const string SCENE = "GameScene";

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

            // A player past the onboarding: a first loop's death before Megatron replays the run, not the game-over popup.
            // Once past it, the player's missions stay from run to run.
            if (SingletonComponent<TelraTia.BBDrift.FTUX.FTUXManager>.Instance.IsFirstLoop)
            {
                SingletonComponent<TelraTia.BBDrift.FTUX.FTUXManager>.Instance.SkipFTUX();
            }
            Run = GameContent.Build();
            Run.Scene.Root.SetActive(true);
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
