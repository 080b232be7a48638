// The scene "GameScene" as the start loads it. Unity instantiates a scene's objects when the flow loads it; the
// scene is not in this repository, so its objects are built in code (GameContent: the run's scene and its content, as
// the scene and its assets hold them). Each frame the start then plays the physics the engine would: the bodies move,
// and at each physics step that the game asks for, each contact is reported as it begins, goes on and ends; and each
// renderer's object hears when the main camera comes to see it and when it no longer does.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BBDrift.Scenes
{
    public class GameSceneLoader
    {
        public const string SCENE = "GameScene";

        private HashSet<(Collider2D, Collider2D)> m_Contacts = new HashSet<(Collider2D, Collider2D)>();
        private HashSet<Renderer> m_Seen = new HashSet<Renderer>();
        private readonly Collider2D[] m_Found = new Collider2D[32];
        private readonly List<(Collider2D, Collider2D)> m_Touching = new List<(Collider2D, Collider2D)>();
        private int m_FoundFrame = -1;
        private bool m_LiftFirst;

        /// <summary>The run of the loaded game scene; null until the flow loads it.</summary>
        public RunScene Run { get; private set; }

        /// <summary>When the game scene was last loaded, in real time.</summary>
        public float LoadedAt { get; private set; }

        public GameSceneLoader()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
            Physics2D.Simulated += OnSimulated;
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (scene.name != SCENE)
            {
                return;
            }
            LoadedAt = Time.unscaledTime;

            // A finger held through the last run's end is still on the screen: the new run's first frame lifts it, and
            // the next puts it down on the new run, as a player's would be.
            m_LiftFirst = Run != null && Run.IsFingerDown;
            Run = GameContent.Build();
            Run.IsFingerDown = m_LiftFirst;
            Run.Scene.Root.SetActive(true);
        }

        /// <summary>
        /// A frame of the run with the finger held at <paramref name="steerX"/> of the screen's width, or lifted (null),
        /// and a tap's finger, if given: the bodies move, the game's physics steps report the contacts, and the renderers
        /// the camera came to see or lost sight of are told.
        /// </summary>
        public void Drive(float? steerX, float deltaTime, Touch? tap = null)
        {
            bool lift = m_LiftFirst;
            m_LiftFirst = false;
            Run.Drive(1, deltaTime, lift ? null : steerX, tap);
            See(Run.Scene.MainCamera);
        }

        /// <summary>
        /// A physics step that the game asks for: each pair of colliders in contact is reported once to both sides, as
        /// it begins, at each step while it goes on, and as it ends.
        /// </summary>
        private void OnSimulated(float step)
        {
            if (Run == null)
            {
                return;
            }
            // The bodies move once a frame (RunScene.Drive): the frame's later steps find what its first found, less
            // the colliders that its contacts turned off.
            if (Time.frameCount != m_FoundFrame)
            {
                m_FoundFrame = Time.frameCount;
                m_Touching.Clear();
                foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>())
                {
                    foreach (Collider2D collider in body.GetComponentsInChildren<Collider2D>())
                    {
                        int count = collider.attachedRigidbody == body ? collider.GetContacts(m_Found) : 0;
                        for (int i = 0; i < count; i++)
                        {
                            Collider2D other = m_Found[i];
                            m_Touching.Add(collider.GetInstanceID() < other.GetInstanceID() ? (collider, other) : (other, collider));
                        }
                    }
                }
            }
            var contacts = new HashSet<(Collider2D, Collider2D)>();
            foreach ((Collider2D a, Collider2D b) in m_Touching)
            {
                if (!a.isActiveAndEnabled || !b.isActiveAndEnabled || !contacts.Add((a, b)))
                {
                    continue;
                }
                Report(a, b, m_Contacts.Contains((a, b)) ? "Stay" : "Enter");
            }
            foreach ((Collider2D a, Collider2D b) in m_Contacts)
            {
                if (!contacts.Contains((a, b)) && a != null && b != null)
                {
                    Report(a, b, "Exit");
                }
            }
            m_Contacts = contacts;
        }

        /// <summary>A contact that begins, goes on or ends, reported to both sides, as the physics step does.</summary>
        private void Report(Collider2D a, Collider2D b, string phase)
        {
            bool isTrigger = a.isTrigger || b.isTrigger;
            RunScene.Report(a, (isTrigger ? "OnTrigger" : "OnCollision") + phase + "2D", isTrigger ? (object)b : new Collision2D(b, a));
            RunScene.Report(b, (isTrigger ? "OnTrigger" : "OnCollision") + phase + "2D", isTrigger ? (object)a : new Collision2D(a, b));
        }

        /// <summary>Tells each renderer's object that the camera came to see it, or no longer sees it.</summary>
        private void See(Camera camera)
        {
            float height = camera.orthographicSize;
            float width = height * camera.aspect;
            Vector3 centre = camera.transform.position;
            var seen = new HashSet<Renderer>();
            foreach (Renderer renderer in Object.FindObjectsOfType<Renderer>())
            {
                Bounds bounds = renderer.bounds;
                if (renderer.enabled && Mathf.Abs(bounds.center.x - centre.x) <= width + bounds.extents.x && Mathf.Abs(bounds.center.y - centre.y) <= height + bounds.extents.y)
                {
                    seen.Add(renderer);
                    if (!m_Seen.Contains(renderer))
                    {
                        renderer.gameObject.SendMessage("OnBecameVisible", SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
            foreach (Renderer renderer in m_Seen)
            {
                if (renderer != null && !seen.Contains(renderer))
                {
                    renderer.gameObject.SendMessage("OnBecameInvisible", SendMessageOptions.DontRequireReceiver);
                }
            }
            m_Seen = seen;
        }
    }
}
