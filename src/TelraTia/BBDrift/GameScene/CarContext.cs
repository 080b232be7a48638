/*
 * Drives the player's car-and-robot character as a state machine. Initialize loads the chosen
 * character's data, spawns its torso and legs visuals under the animated parent and moves them
 * onto the capture layer. It also builds hit-flash materials, loads colliders and hands both
 * animators to every state. The GoTo and PlayIntro methods then switch states by string id,
 * toggling the car and robot colliders first. They store the caller's callback on the new state's
 * OnStateDone, or call it at once when no animated transition applies. Every state change is
 * broadcast to observers, and viewport velocity updates steer the legs while in ROBOT_RUN.
 */
using TelraTia.Extensions;
using TelraTia.BudgeAnimations;
using TelraTia.BBDrift.Character;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    public class CarContext : Context
    {
        /// <summary>
        /// State ids are these enum names turned into strings with ToString, so renaming a member
        /// changes the id that SetCurrentState and the StateId comparisons expect.
        /// </summary>
        public enum eCarStates
        {
            CAR_IDLE,
            CAR_TO_ROBOT,
            ROBOT_RUN,
            ROBOT_TO_CAR,
            ROBOT_DEATH,
            ROBOT_DEATH_IDLE,
            CAR_DEATH,
            CAR_DEATH_IDLE,
            INTRO,
            DIALOGUE
        };

        /// <summary>
        /// Both placeholders get the same asset name: for an asset name X the path is
        /// SpriteAtlases/InGame/Characters/X/CharacterSelect_X/CharacterSelect_XData.
        /// </summary>
        public const string CHARACTER_ATLAS_PATH_FORMAT = "SpriteAtlases/InGame/Characters/{0}/CharacterSelect_{1}/CharacterSelect_{1}Data";
        public const int CHARACTER_SPRITE_ID = 1;
        /// <summary>
        /// Notification key sent by SetCurrentState with the new state id as its payload.
        /// </summary>
        public const string ON_STATE_CHANGE_KEY = "ON_STATE_CHANGE";
        /// <summary>
        /// Slot positions in m_CurrentVisuals and in the animator array handed to the states, torso
        /// at 0 and legs at 1.
        /// </summary>
        public const int TORSO_VISUALS_INDEX = 0;
        public const int LEGS_VISUALS_INDEX = 1;

        /// <summary>
        /// Layer that every spawned visual transform, inactive ones included, is moved onto in
        /// Initialize.
        /// </summary>
        private const string RENDER_TEXTURE_LAYER = "CharacterCapture";
        /// <summary>
        /// Shader float property that SetGlitchIntensity writes on each hit material.
        /// </summary>
        private const string CHARACTER_FLASH_INTENSITY_KEY = "_Intensity";

        public CharacterData CurrentCharacterData { get; private set; }

        /// <summary>
        /// Looks up by key, so this returns null until Initialize has loaded colliders, or when the
        /// character has no collider under that name.
        /// </summary>
        public Collider2D ShieldCollider
        {
            get
            {
                return GetCollider("Shield");
            }
        }
        public Collider2D CarCollider
        {
            get
            {
                return GetCollider("Car");
            }
        }
        public Collider2D RobotCollider
        {
            get
            {
                return GetCollider("Robot");
            }
        }
        /// <summary>
        /// One material per visual slot, created only when the inverted shader is assigned;
        /// otherwise null, and reset to null when a new character replaces the old one.
        /// </summary>
        public Material[] CurrentMaterials { get; private set; }

        public Transform AnimatedVisualParent
        {
            get
            {
                return m_AnimatedVisualParent;
            }
        }
        /// <summary>
        /// True for the transition into robot form, the run, the intro and dialogue; ROBOT_TO_CAR
        /// and the death states count as not robot.
        /// </summary>
        public bool IsRobot
        {
            get
            {
                if (CurrentState != null)
                {
                    return CurrentState.StateId == ROBOT_RUN_STATE_ID || CurrentState.StateId == CAR_TO_ROBOT_STATE_ID || CurrentState.StateId == INTRO_STATE_ID || CurrentState.StateId == DIALOGUE_STATE_ID;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Vertical viewport speed compared in IsGoingForward: above it counts as forward, at or
        /// below it as backward.
        /// </summary>
        public const float VERTICAL_THRESHOLD = 0;

        [SerializeField]
        private Transform m_AnimatedVisualParent;
        [SerializeField]
        private PlayerResourcesManager m_PlayerResourcesManager;
        /// <summary>
        /// Optional UI image; when set, Initialize gives it the character's select atlas and
        /// sprite.
        /// </summary>
        [SerializeField]
        private AlriLix m_CharacterImage;
        [SerializeField]
        private ClipLine m_CharacterClipping;
        /// <summary>
        /// Optional frames tinted with the character's UI color in Initialize.
        /// </summary>
        [SerializeField]
        private AlriLix[] m_ColoredUIFrames;
        [SerializeField]
        private MeshFilter m_MainTexture;
        [SerializeField]
        private MeshFilter m_ShadowTexture;
        /// <summary>
        /// Receives the character's shadow offset ratio in Initialize.
        /// </summary>
        [SerializeField]
        private OffsetShadow m_Shadow;

        [Header("Hit visuals")]
        [SerializeField]
        private Shader m_InvertedAlriLixShader;
        [SerializeField]
        private Color m_PlayerGlitchColor;

        /// <summary>
        /// Torso and legs instances owned by this context; they are destroyed and rebuilt on each
        /// later Initialize.
        /// </summary>
        private GameObject[] m_CurrentVisuals;

        /// <summary>
        /// Priority is Shield, then Robot, then Car: with shield and robot both enabled, the shield
        /// is returned. The dictionary is indexed directly, so once it is non-null it is expected
        /// to hold Shield and Robot entries.
        /// </summary>
        public Collider2D CurrentCollider
        {
            get
            {
                if (m_Colliders != null)
                {
                    if (m_Colliders["Shield"].enabled)
                    {
                        return m_Colliders["Shield"];
                    }
                    else if (m_Colliders["Robot"].enabled)
                    {
                        return m_Colliders["Robot"];
                    }
                    return m_Colliders["Car"];
                }
                else
                {
                    return null;
                }
            }
        }

        public Vector2 ViewportVelocity
        {
            get;
            private set;
        }

        public Transform LegsTransform
        {
            get
            {
                // Reads slot 1 (the legs), so Initialize must have run first.
                return m_CurrentVisuals[1].transform;
            }
        }

        /// <summary>
        /// Cached string ids, so the checks in IsRobot and NeedsTransformation avoid calling
        /// ToString each time.
        /// </summary>
        private readonly string ROBOT_RUN_STATE_ID = eCarStates.ROBOT_RUN.ToString();
        private readonly string CAR_IDLE_STATE_ID = eCarStates.CAR_IDLE.ToString();
        private readonly string CAR_TO_ROBOT_STATE_ID = eCarStates.CAR_TO_ROBOT.ToString();
        private readonly string ROBOT_TO_CAR_STATE_ID = eCarStates.ROBOT_TO_CAR.ToString();
        private readonly string INTRO_STATE_ID = eCarStates.INTRO.ToString();
        private readonly string DIALOGUE_STATE_ID = eCarStates.DIALOGUE.ToString();

        public bool m_EnableAudioInContext = true;

        /// <summary>
        /// Direction from the previous IsGoingForward call; starts as forward.
        /// </summary>
        private bool m_WasGoingForward = true;

        /// <summary>
        /// Keyed by collider name and replaced by whatever LoadColliders returns, which is why
        /// callers also check it for null.
        /// </summary>
        private Dictionary<string, Collider2D> m_Colliders = new Dictionary<string, Collider2D>();

        protected override void Awake()
        {
            base.Awake();

            if (m_MainTexture != null && m_ShadowTexture != null)
            {
                // Vertex colors for the main mesh are set all white and the shadow mesh all black;
                // the same array is refilled and reused for the shadow after the main mesh has
                // taken its colors.
                Color[] t_MainColor = new Color[m_MainTexture.mesh.vertexCount];

                for (int i = 0; i < t_MainColor.Length; i++)
                {
                    t_MainColor[i] = Color.white;
                }

                m_MainTexture.mesh.colors = t_MainColor;

                for (int i = 0; i < t_MainColor.Length; i++)
                {
                    t_MainColor[i] = Color.black;
                }

                m_ShadowTexture.mesh.colors = t_MainColor;
            }
        }

        /// <summary>
        /// Must run before the states are used, since it fills CurrentCharacterData, the visuals,
        /// the colliders and the animators each BaseCarState plays. Calling it again swaps
        /// characters by first destroying the previous visuals.
        /// </summary>
        public void Initialize(CarUtilities.eCars car)
        {
            // Non-null data means a character was set up before, so its visuals are destroyed and
            // its materials dropped before the new one loads.
            if (CurrentCharacterData != null)
            {
                for (int i = 0; i != m_CurrentVisuals.Length; ++i)
                {
                    Destroy(m_CurrentVisuals[i]);
                }

                CurrentMaterials = null;
            }

            CurrentCharacterData = m_PlayerResourcesManager.GetCharacterData(car);

            if (m_Shadow != null) m_Shadow.m_OffsetModifier = CurrentCharacterData.m_ShadowOffsetRatio;

            GameObject carVisuals = Instantiate(CurrentCharacterData.LoadTorsoVisuals(), m_AnimatedVisualParent);
            GameObject legsVisuals = Instantiate(CurrentCharacterData.LoadLegsVisuals(), m_AnimatedVisualParent);

            m_CurrentVisuals = new GameObject[2];

            m_CurrentVisuals[TORSO_VISUALS_INDEX] = carVisuals;
            // The torso is shifted 0.1 units along negative z so it does not share a depth with
            // the legs.
            m_CurrentVisuals[TORSO_VISUALS_INDEX].transform.localPosition += Vector3.back * 0.1f;
            m_CurrentVisuals[LEGS_VISUALS_INDEX] = legsVisuals;

            int captureLayer = LayerMask.NameToLayer(RENDER_TEXTURE_LAYER);
            for (int i = 0; i != m_CurrentVisuals.Length; ++i)
            {
                // GetComponentsInChildren(true) includes inactive children and the root itself, so
                // the whole hierarchy renders on the capture layer.
                Transform[] carModelTransforms = m_CurrentVisuals[i].GetComponentsInChildren<Transform>(true);
                for (int m = 0; m < carModelTransforms.Length; m++)
                {
                    carModelTransforms[m].gameObject.layer = captureLayer;
                }
            }

            // The existing dictionary is passed in and the returned one replaces it.
            m_Colliders = CurrentCharacterData.LoadColliders(transform, m_Colliders);

            if (m_InvertedAlriLixShader != null)
            {
                // Each visual gets its own material from the inverted shader, shared by all of
                // that visual's mesh renderers. The texture is copied from each renderer in turn,
                // so the material ends up with the last renderer's texture, tinted with the glitch
                // color.
                CurrentMaterials = new Material[m_CurrentVisuals.Length];
                for (int i = 0; i != m_CurrentVisuals.Length; ++i)
                {
                    CurrentMaterials[i] = new Material(m_InvertedAlriLixShader);

                    MeshRenderer[] t_AlriLixs = m_CurrentVisuals[i].GetComponentsInChildren<MeshRenderer>();
                    foreach (MeshRenderer t_AlriLix in t_AlriLixs)
                    {
                        Material t_Material = t_AlriLix.sharedMaterial;
                        CurrentMaterials[i].mainTexture = t_Material.mainTexture;
                        CurrentMaterials[i].color = m_PlayerGlitchColor;

                        t_AlriLix.sharedMaterial = CurrentMaterials[i];
                    }
                }
            }

            if (m_CharacterImage != null)
            {
                string characterAssetName = CurrentCharacterData.Character.ToString().EnumToAssetName();
                string filePath = string.Format(CHARACTER_ATLAS_PATH_FORMAT, characterAssetName, characterAssetName);
                AlriLixAtlasData characterAtlasData = AssetBundleHelper.Instance.GetAssetFromBundle<AlriLixAtlasData>("bumblebee_resources", filePath, false);

                m_CharacterImage.AtlasData = characterAtlasData;
                m_CharacterImage.SpriteId = CHARACTER_SPRITE_ID;
            }

            if (m_CharacterClipping != null)
            {
                // Initial Clip Line Setup
                m_CharacterClipping.SetShader();
            }

            if (m_ColoredUIFrames != null)
            {
                foreach (AlriLix t_UIFrame in m_ColoredUIFrames)
                {
                    t_UIFrame.color = CurrentCharacterData.UIColor;
                }
            }

            // Array order follows the visual slots, so states get the torso at 0 and the legs at
            // 1; an entry is null if that visual has no BudgeAnimator.
            BudgeAnimator[] characterAnimators = new BudgeAnimator[m_CurrentVisuals.Length];
            for (int i = 0; i != m_CurrentVisuals.Length; ++i)
            {
                characterAnimators[i] = m_CurrentVisuals[i].GetComponent<BudgeAnimator>();
            }

            // Every state in m_States must derive from BaseCarState, or the cast throws.
            foreach (State state in m_States)
            {
                ((BaseCarState)state).SetAnimator(characterAnimators);
            }

            // Starts in car form, with only the car collider enabled.
            if (m_Colliders != null)
            {
                EnableCollider(CarCollider, true);
                EnableCollider(RobotCollider, false);
                EnableCollider(ShieldCollider, false);
            }
        }

        /// <summary>
        /// From CAR_IDLE the animated CAR_TO_ROBOT transition runs and onComplete waits for its
        /// OnStateDone. From any other state, or none, it jumps straight to ROBOT_RUN and calls
        /// onComplete right away. In both cases the colliders switch to robot before the state
        /// changes.
        /// </summary>
        public void GoToRobot(Action onComplete = null)
        {
            if (m_Colliders != null)
            {
                EnableCollider(CarCollider, false);
                EnableCollider(RobotCollider, true);
            }

            if (CurrentState != null && CurrentState.StateId == eCarStates.CAR_IDLE.ToString())
            {
                SetCurrentState(eCarStates.CAR_TO_ROBOT.ToString());
                // Assigned after SetCurrentState so the callback lands on the new transition state
                // rather than the old one.
                CurrentState.OnStateDone = onComplete;
            }
            else
            {
                SetCurrentState(eCarStates.ROBOT_RUN.ToString());
                if (onComplete != null) onComplete();
            }
        }

        /// <summary>
        /// Only ROBOT_RUN or INTRO get the animated ROBOT_TO_CAR transition, with the callback on
        /// its OnStateDone. Otherwise the state becomes CAR_IDLE, and onComplete is neither stored
        /// nor called.
        /// </summary>
        public void GoToCar(Action onComplete = null)
        {
            if (m_Colliders != null)
            {
                EnableCollider(RobotCollider, false);
                EnableCollider(CarCollider, true);
            }

            if (CurrentState != null && (CurrentState.StateId == eCarStates.ROBOT_RUN.ToString() || CurrentState.StateId == eCarStates.INTRO.ToString()))
            {
                SetCurrentState(eCarStates.ROBOT_TO_CAR.ToString());
                CurrentState.OnStateDone = onComplete;
            }
            else
            {
                SetCurrentState(eCarStates.CAR_IDLE.ToString());
            }
        }

        /// <summary>
        /// Enables the robot collider and always enters INTRO, attaching onComplete to it.
        /// </summary>
        public void PlayIntro(Action onComplete = null)
        {
            if (m_Colliders != null)
            {
                EnableCollider(CarCollider, false);
                EnableCollider(RobotCollider, true);
            }

            SetCurrentState(eCarStates.INTRO.ToString());
            CurrentState.OnStateDone = onComplete;
        }

        /// <summary>
        /// Disables the car and robot colliders, leaving the shield as it is. ROBOT_RUN leads to
        /// ROBOT_DEATH and CAR_IDLE to CAR_DEATH, each firing onComplete when done. Any other
        /// current state is kept and onComplete is called immediately; with no state yet, it enters
        /// CAR_DEATH.
        /// </summary>
        public void GoToDeath(Action onComplete = null)
        {
            if (m_Colliders != null)
            {
                EnableCollider(RobotCollider, false);
                EnableCollider(CarCollider, false);
            }

            if (CurrentState != null)
            {
                if (CurrentState.StateId == eCarStates.ROBOT_RUN.ToString())
                {
                    SetCurrentState(eCarStates.ROBOT_DEATH.ToString());
                    CurrentState.OnStateDone = onComplete;
                }
                else if (CurrentState.StateId == eCarStates.CAR_IDLE.ToString())
                {
                    SetCurrentState(eCarStates.CAR_DEATH.ToString());
                    CurrentState.OnStateDone = onComplete;
                }
                else
                {
                    if (onComplete != null) onComplete();
                }
            }
            else
            {
                SetCurrentState(eCarStates.CAR_DEATH.ToString());
                CurrentState.OnStateDone = onComplete;
            }
        }

        /// <summary>
        /// Enters DIALOGUE from any state, or none, and hands onComplete to it.
        /// </summary>
        public void GoToDialogue(Action onComplete = null)
        {
            if (CurrentState != null)
            {
                SetCurrentState(eCarStates.DIALOGUE.ToString());
                CurrentState.OnStateDone = onComplete;
            }
            else
            {
                SetCurrentState(eCarStates.DIALOGUE.ToString());
                CurrentState.OnStateDone = onComplete;
            }
        }

        /// <summary>
        /// The velocity is stored before IsGoingForward runs, because that method reads
        /// ViewportVelocity.y; only ROBOT_RUN passes the result on to the legs.
        /// </summary>
        public void SetViewportVelocity(Vector2 viewportVelocity)
        {
            ViewportVelocity = viewportVelocity;

            if (CurrentState != null)
            {
                if (CurrentState.StateId == eCarStates.ROBOT_RUN.ToString())
                {
                    RobotRunState t_RobotRunState = CurrentState as RobotRunState;
                    bool t_IsGoingForward = IsGoingForward(viewportVelocity.y);
                    t_RobotRunState.SetLegsDirection(t_IsGoingForward, viewportVelocity);
                }
            }
        }

        /// <summary>
        /// Needs CurrentMaterials, which exists only when the inverted shader was set during
        /// Initialize; the same intensity is written to the torso and legs materials.
        /// </summary>
        public void SetGlitchIntensity(float intensity)
        {
            for (int i = 0; i != CurrentMaterials.Length; ++i)
            {
                CurrentMaterials[i].SetFloat(CHARACTER_FLASH_INTENSITY_KEY, intensity);
            }
        }

        /// <summary>
        /// Observers are notified after the base switch, so they already see the new state as
        /// current.
        /// </summary>
        public override void SetCurrentState(string stateId)
        {
            base.SetCurrentState(stateId);
            NotifyObservers(new sNotification(ON_STATE_CHANGE_KEY, stateId));
        }

        /// <summary>
        /// True only for CAR_IDLE going to CAR_TO_ROBOT and ROBOT_RUN going to ROBOT_TO_CAR; a
        /// current state must exist.
        /// </summary>
        public bool NeedsTransformation(string state)
        {
            if(CurrentState.StateId == CAR_IDLE_STATE_ID)
            {
                if(state == CAR_TO_ROBOT_STATE_ID)
                {
                    return true;
                }
            }
            else if(CurrentState.StateId == ROBOT_RUN_STATE_ID)
            {
                if(state == ROBOT_TO_CAR_STATE_ID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Because SetViewportVelocity stores the velocity first, both branches test the new y.
        /// Trace: previously forward, y = -0.2 gives false; then y = 0 keeps false; then y = 0.3
        /// gives true. The result is saved for the next call.
        /// </summary>
        private bool IsGoingForward(float verticalVelocity)
        {
            bool t_IsGoingForward = true;

            if(m_WasGoingForward)
            {
                if (ViewportVelocity.y <= VERTICAL_THRESHOLD)
                {
                    t_IsGoingForward = false;
                }
            }
            else
            {
                if(verticalVelocity > VERTICAL_THRESHOLD)
                {
                    t_IsGoingForward = true;
                }
                else
                {
                    t_IsGoingForward = m_WasGoingForward;
                }
            }

            m_WasGoingForward = t_IsGoingForward;

            return t_IsGoingForward;
        }

        /// <summary>
        /// Null colliders, which the lookups return when a key is missing, are ignored.
        /// </summary>
        private void EnableCollider(Collider2D collider, bool enable)
        {
            if (collider != null)
            {
                collider.enabled = enable;
            }
        }
        private Collider2D GetCollider(string key)
        {
            if (m_Colliders != null && m_Colliders.ContainsKey(key))
            {
                return m_Colliders[key];
            }
            return null;
        }
    }
}
