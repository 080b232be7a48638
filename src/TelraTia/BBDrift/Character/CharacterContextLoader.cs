/*
 * Keeps one CarContext instance for each car the player has not unlocked, parked together under a
 * single anchor object, and hands them out to preview code on request. Loading is lazy: when
 * FlowManager notifies this observer with the action "PLAY_MOVIE", Load creates the anchor and
 * asks the asset bundle helper for one CarContext prefab asynchronously. OnLoaded then clones that
 * prefab once per locked car, sets each clone up and stores it by car. Consumers such as
 * CharacterPreview borrow a context with GetContext, give it back with ReturnContext, and can
 * reset every context to car form with ResetContextsToCar.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace TelraTia.BBDrift.Character
{
    public class CharacterContextLoader : SingletonComponent<CharacterContextLoader>
    {
        /// <summary>
        /// Action value in FlowManager notifications that starts Load; it is compared exactly and
        /// case-sensitively in OnNotify.
        /// </summary>
        private const string LOAD_TRIGGER_ACTION = "PLAY_MOVIE";
        /// <summary>
        /// Passed unchanged as the asset path when loading the prefab from the bundle.
        /// </summary>
        private const string PATH_FORMAT = "Prefabs/CharacterSelect/CarContexts/CarContext";
        private const string ANCHOR_NAME = "ContextAnchor";
        /// <summary>
        /// World position given to the anchor; every parked context sits at the anchor's local
        /// origin, so they all share this one point.
        /// </summary>
        private static readonly Vector3 ANCHOR_POSITION = new Vector3(5000f, -5000f,  0f);
        /// <summary>
        /// Applied to every new context through SetViewportVelocity.
        /// </summary>
        private static readonly Vector2   VELOCITY = new Vector2( 0f, 10f);
        //================================================================================
        // Variables
        //--------------------------------------------------------------------------------
        private Transform m_ContextAnchor;
        /// <summary>
        /// Becomes true as soon as Load runs, before the asynchronous prefab load has delivered any
        /// contexts.
        /// </summary>
        private bool m_IsLoaded;
        /// <summary>
        /// Holds entries only for cars that were locked when OnLoaded ran, keyed by car.
        /// </summary>
        private Dictionary<CarUtilities.eCars, TelraTia.BBDrift.GameScene.CarContext> m_Contexts = new Dictionary<CarUtilities.eCars, TelraTia.BBDrift.GameScene.CarContext>();

        //================================================================================
        // Initialization
        //--------------------------------------------------------------------------------
        protected override void Initialize()
        {
            base.Initialize();
            // Registration is attempted only here, so if FlowManager does not exist yet, this
            // loader never receives the trigger action and never loads.
            if (!FlowManager.IsInstanceNull)
            {
                FlowManager.Instance.RegisterObserver(this);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Mirrors the registration in Initialize so FlowManager stops notifying a destroyed
            // loader.
            if (!FlowManager.IsInstanceNull)
            {
                FlowManager.Instance.UnregisterObserver(this);
            }
        }

        //================================================================================
        // Accessors
        //--------------------------------------------------------------------------------
        public TelraTia.BBDrift.GameScene.CarContext GetContext(CarUtilities.eCars character)
        {
            // Returns null for unlocked cars and for every car until OnLoaded has filled the
            // dictionary.
            if (m_Contexts.ContainsKey(character))
            {
                return m_Contexts[character];
            }

            return null;
        }

        public void ResetContextsToCar()
        {
            foreach(KeyValuePair<CarUtilities.eCars, TelraTia.BBDrift.GameScene.CarContext> kvp in m_Contexts)
            {
                // Passes a null completion callback, so nothing is told when each transformation
                // ends.
                kvp.Value.GoToCar(null);
            }
        }

        public void ReturnContext(TelraTia.BBDrift.GameScene.CarContext context)
        {
            // Parks a borrowed context back at the anchor; its scale is left as the borrower set
            // it.
            context.transform.parent = m_ContextAnchor;
            context.transform.localPosition = Vector3.zero;
        }

        public void SetAnchorsEnable(bool enable)
        {
            // Needs Load to have run first, because the anchor only exists after InitializeAnchor.
            m_ContextAnchor.gameObject.SetActive(enable);
        }

        //================================================================================
        // Loading
        //--------------------------------------------------------------------------------
        private void Load()
        {
            // Guards against building the anchor and starting the prefab load more than once.
            if (!m_IsLoaded)
            {
                // The anchor has to exist before OnLoaded parents the clones under it.
                InitializeAnchor();
                InitializeAllContexts();
                m_IsLoaded = true;
            }
        }

        private void InitializeAnchor()
        {
            m_ContextAnchor = new GameObject(ANCHOR_NAME).transform;
            m_ContextAnchor.transform.parent = transform;
            // Set after parenting, and as a world position, so the anchor lands on ANCHOR_POSITION
            // whatever this loader's own transform is.
            m_ContextAnchor.transform.position = ANCHOR_POSITION;
        }
        //================================================================================
        // Context Loading
        //--------------------------------------------------------------------------------
        private void InitializeAllContexts()
        {
            TelraTia.BBDrift.Configs.PlayerCarsDataManager playerCarsDataManager = TelraTia.BBDrift.Configs.PlayerCarsDataManager.Instance;
            // Loads only while at least one car is still locked; for example, with five enum
            // values and five unlocked cars, nothing is requested and the dictionary stays empty.
            if (playerCarsDataManager.GetAllUnlockedCars().Count < Enum.GetValues(typeof(CarUtilities.eCars)).Length)
            {
                // One prefab is fetched for all cars; OnLoaded receives it when the coroutine
                // finishes.
                StartCoroutine(
                    AssetBundleHelper.Instance.GetAssetFromBundleAsyncCoroutine<TelraTia.BBDrift.GameScene.CarContext>(
                        OnLoaded,
                        "bumblebee_resources",
                        PATH_FORMAT
                    )
                );
            }
        }

        private void OnLoaded(string assetPath, TelraTia.BBDrift.GameScene.CarContext context)
        {
            // A null result from the bundle leaves the dictionary empty, and nothing retries the
            // load.
            if (context != null)
            {
                TelraTia.BBDrift.Configs.PlayerCarsDataManager playerCarsDataManager = TelraTia.BBDrift.Configs.PlayerCarsDataManager.Instance;
                foreach (CarUtilities.eCars character in (CarUtilities.eCars[])Enum.GetValues(typeof(CarUtilities.eCars)))
                {
                    // Unlocked cars get no context, so GetContext returns null for them.
                    if (!playerCarsDataManager.HasUnlockedCharacter(character))
                    {
                        TelraTia.BBDrift.GameScene.CarContext newContext = Instantiate(context);
                        newContext.name += "_" + character.ToString();
                        // For a prefab named P, Instantiate gives "P(Clone)", the append gives
                        // "P(Clone)_<car>", and the Replace leaves "P_<car>".
                        newContext.name = newContext.name.Replace("(Clone)", string.Empty);
                        newContext.transform.parent = m_ContextAnchor;
                        // Each clone sits at the anchor's origin until a preview borrows it.
                        newContext.transform.localPosition = Vector3.zero;
                        newContext.Initialize(character);
                        newContext.SetViewportVelocity(VELOCITY);

                        // The preview initializer is optional on the prefab; without it the car
                        // stats are not applied.
                        CarPreviewInitializer initializer = newContext.GetComponent<CarPreviewInitializer>();
                        if (initializer != null)
                        {
                            initializer.Initialize(newContext, playerCarsDataManager.GetCarStats(character));
                        }

                        ((GameScene.RobotRunState)newContext.GetState(TelraTia.BBDrift.GameScene.CarContext.eCarStates.ROBOT_RUN.ToString())).EndFiring();
                        // The context is stored only after full setup, including ending the
                        // robot-run state's firing just above; a repeated car value would
                        // overwrite its earlier entry.
                        m_Contexts[character] = newContext;
                    }
                }
            }
        }
        //================================================================================
        // Event Handling
        //--------------------------------------------------------------------------------
        public override void OnNotify(ISubject aSubject, object aArgs)
        {
            base.OnNotify(aSubject, aArgs);
            // Only dictionary arguments sent by FlowManager are considered; other subjects and
            // argument types are ignored.
            if (aSubject is FlowManager && aArgs is Dictionary<string, object>)
            {
                Dictionary<string, object> args = aArgs as Dictionary<string, object>;
                if (args != null && args.ContainsKey("ACTION"))
                {
                    // ToString on the stored value is what gets compared, so a non-string action
                    // still matches if its text equals the trigger.
                    string action = args["ACTION"].ToString();
                    if (String.Compare(action, LOAD_TRIGGER_ACTION) == 0)
                    {
                        Load();
                    }
                }
            }
        }
    }
}
