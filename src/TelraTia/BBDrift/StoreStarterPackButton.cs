/*
 * Store entry that sells either the starter pack or the current character pack from
 * CharacterPackManager, and switches between packs in place. Awake resolves the pack and renames
 * the object, pack controller and scroll item after it. It then either removes the entry when it
 * should not be sold, or sets up visuals and a repeating timer that redraws the countdown. Update
 * watches a character pack's countdown; on expiry the manager is told, the next pack is fetched,
 * and an animation rebuilds the visuals while the entry is scaled to zero. Buying unlocks the
 * pack's character or marks the starter pack as bought.
 */
using TelraTia.BBDrift.Character;
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.GameEvents;
using TelraTia.BBDrift.TextUtilities;
using TelraTia.BBDrift.WorldWideEvents;
using TelraTia.Extensions;
using TelraTia.StoreFront;
using TelraTia.UnityIAP;
using TelraTia.UnityIAP.Products;
using DG.Tweening;
using System;
using System.Collections;
using TMPro;
using UnityEngine;

namespace TelraTia.BBDrift
{
    public class StoreStarterPackButton : StoreCurrencyPackButton
    {
        /// <summary>
        /// Durations, in seconds as DOTween takes them, of the shrink, the regrow and the wait
        /// before shrinking when the pack changes.
        /// </summary>
        private const float NEW_CHARACTER_ANIMATION_IN_TIME = 0.45f;
        private const float NEW_CHARACTER_ANIMATION_OUT_TIME = 0.3f;
        private const float NEW_CHARACTER_ANIMATION_DELAY_TIME = 0.3f;

        [SerializeField] private GameObject m_BuyButton;
        [SerializeField] private ScrollData m_ScrollData;

        [SerializeField] private TextMeshPro m_Timer;
        [SerializeField] private MultiColorRampInitilizer m_CharacterLevelColorRamp;

        [SerializeField] private Transform m_AnimationAnchor;
        [SerializeField] private Transform m_LimitedTimeOfferLayout;

        [SerializeField] private AlriLix m_LevelFrontSprite;
        [SerializeField] private AlriLix m_LevelBackSprite;
        [SerializeField] private LocalizedCharacterName m_CharacterName;
        [SerializeField] private AlriLix m_CharacterPortrait;
        [SerializeField] private AlriLix m_CharacterCar;
        [SerializeField] private Material m_CharacterPortraitMaterial;

        [SerializeField] private BoundedText m_StarterPackTitle;
        [SerializeField] private TextOutline m_StarterPackTitleOutline;
        [SerializeField] private Transform m_CharacterPackVisualAnchor;
        [SerializeField] private Transform m_StarterPackVisualAnchor;
        /// <summary>
        /// Pack currently sold, where null means the starter pack. m_PreviousCharacterPack holds
        /// the pack last shown, so a change can be detected.
        /// </summary>
        private CharacterPacksConfiguration.CharacterPackData m_CurrentCharacterPack;
        private CharacterPacksConfiguration.CharacterPackData m_PreviousCharacterPack;

        /// <summary>
        /// Its done callback redraws the countdown and RefreshTimerVisuals restarts it, so the text
        /// refreshes once per timer interval.
        /// </summary>
        private BBDriftTimer m_RefreshTimer = new BBDriftTimer(1f, false);

        private bool IsStarterPack { get { return m_CurrentCharacterPack == null; } }

        /// <summary>
        /// Also used as the object name, pack controller name and scroll item id, so all of these
        /// follow the current pack's key.
        /// </summary>
        protected override string StorePackName
        {
            get {
                if (IsStarterPack)
                {
                    return "STARTER_PACK";
                }
                else
                {
                    return m_CurrentCharacterPack.Key;
                }
            }
        }
        /// <summary>
        /// Null means no countdown: either the starter pack is already bought, or the character
        /// pack has DaysAvailable of zero or less. Otherwise UpsellController turns the day count
        /// into a remaining time; for example, DaysAvailable 3 passes a three-day span.
        /// </summary>
        private TimeSpan? TimeLeftForCurrentPack
        {
            get
            {
                if (IsStarterPack)
                {
                    if (Singleton<UpsellController>.Instance.HasPurchasedStarterPack) { return null; }
                    return Singleton<UpsellController>.Instance.TimeLeftForStorePack(TimeSpan.FromDays(Singleton<UpsellController>.Instance.Config.UpsellConfigData.StarterPackData.DaysAvailableAfterOnboarding));
                }
                else
                {
                    if (m_CurrentCharacterPack.DaysAvailable <= 0) { return null; }
                    else { return Singleton<UpsellController>.Instance.TimeLeftForStorePack(TimeSpan.FromDays(m_CurrentCharacterPack.DaysAvailable)); }
                }

            }
        }
        /// <summary>
        /// The pack is resolved first, because the title, visual anchors, buy button setup and
        /// StorePackName all depend on it. base.Awake runs only for an entry that is kept.
        /// </summary>
        protected override void Awake()
        {
            AssignCurrentCharacterPack();
            SetTitle();

            m_CharacterPackVisualAnchor.gameObject.SetActive(!IsStarterPack);
            m_StarterPackVisualAnchor.gameObject.SetActive(IsStarterPack);

            SetupBuyButton(StorePackName);

            InitializePack();

            /// This may be able to be changed in the future to a character ID, but lets see if we will even need to do that going forward... If we do, then just add that Character ID here...
            m_PreviousCharacterPack = m_CurrentCharacterPack;

            // Recorded only when no date exists yet, so later Awakes keep the first one.
            if (!Singleton<UpsellController>.Instance.StoreCharacterPackAppearanceDate.HasValue)
            {
                Singleton<UpsellController>.Instance.StoreCharacterPackAppearanceDate = System.DateTime.Now;
            }

            // The entry is dropped when the starter pack is already bought. A character pack entry
            // is also dropped when its character is already unlocked, and that case is logged as
            // an error.
            bool destroy = false;
            // Check if the user has already gotten the character from the starter pack.
            if (IsStarterPack)
            {
                if (Singleton<UpsellController>.Instance.HasPurchasedStarterPack || (m_CurrentCharacterPack != null && !SingletonComponent<PlayerCarsDataManager>.Instance.HasUnlockedCharacter(m_CurrentCharacterPack.Character)))
                {
                    destroy = true;
                }
            }
            else
            {
                if (SingletonComponent<PlayerCarsDataManager>.Instance.HasUnlockedCharacter(m_CurrentCharacterPack.Character))
                {
                    destroy = true;
                    Debudge.LogError(m_CurrentCharacterPack.Character + " was already unlocked. This should not happen as the m_CurrentCharacterPack should be null here.");
                }
            }

            if (destroy)
            {

                // StoreScrollData.RemoveComponent also removes the section header if this was its
                // section's last item; other ScrollData types only lose the entry.
                if (m_ScrollData != null)
                {
                    ScrollDataItem scrollItem = GetComponentInParent<ScrollDataItem>();
                    if (scrollItem != null)
                    {
                        StoreScrollData scrollData = m_ScrollData as StoreScrollData;
                        if (scrollData != null)
                        {
                            scrollData.RemoveComponent(scrollItem);
                        }
                        else
                        {
                            m_ScrollData.ComponentList.Remove(scrollItem);
                        }
                        
                    }
                }
                // Destroyed at once; the else branch with base.Awake and the timer setup is
                // skipped.
                DestroyImmediate(this.gameObject);
            }
            else
            {
                base.Awake();

                if (!IsStarterPack)
                {
                    AssignCharacterVisuals();
                }
                // Draws the countdown once, then lets the timer repeat it.
                RefreshTimerVisuals();
                m_RefreshTimer.m_OnDone = RefreshTimerVisuals;
                m_RefreshTimer.Start();
            }
        }
        /// <summary>
        /// Checked every frame: a character pack whose countdown has reached zero is finished as
        /// not bought, which moves to the next pack and animates the switch.
        /// </summary>
        private void Update()
        {
            m_RefreshTimer.Update();
            if (!IsStarterPack && m_CurrentCharacterPack != null)
            {
                if(TimeLeftForCurrentPack.HasValue)
                {
                    if (TimeLeftForCurrentPack.Value <= TimeSpan.Zero)
                    {
                        FinishPack(false);
                    }
                }
            }
        }
        /// <summary>
        /// Animates and redraws when the starter pack is still unbought, or when the character pack
        /// differs from the one last shown. The new pack is recorded first, so the same change does
        /// not animate twice.
        /// </summary>
        public void TriggerPackRefreshForNewCharacter()
        {
            bool triggerStarterCharacterDurationChange = IsStarterPack && !Singleton<UpsellController>.Instance.HasPurchasedStarterPack;
            bool triggerCharacterPackDurationChange = !IsStarterPack && m_PreviousCharacterPack != m_CurrentCharacterPack;

            if (triggerCharacterPackDurationChange || triggerStarterCharacterDurationChange)
            {
                /// This may be able to be changed in the future to a character ID, but lets see if we will even need to do that going forward... If we do, then just add that Character ID here...
                m_PreviousCharacterPack = m_CurrentCharacterPack;

                StartCoroutine(AnimateNewCharacterPack());
                RefreshTimerVisuals();
            }
        }

        /// <summary>
        /// Forces the buy button hidden for a bought starter pack and for a missing or expired
        /// character pack, then lets the base class apply the flag.
        /// </summary>
        protected override void ToggleButtonVisibility(bool isShown)
        {
            if (IsStarterPack)
            {
                if (Singleton<UpsellController>.Instance.HasPurchasedStarterPack)
                {
                    isShown = false;
                }
            }
            else
            {
                if (m_CurrentCharacterPack == null || (TimeLeftForCurrentPack.HasValue && TimeLeftForCurrentPack.Value <= TimeSpan.Zero))
                {
                    isShown = false;
                }
            }
            base.ToggleButtonVisibility(isShown);
        }
        /// <summary>
        /// A character purchase reports the key, unlocks the character and finishes the pack as
        /// passed, which fetches the next pack without the switch animation. The purchase event is
        /// sent for both pack types.
        /// </summary>
        protected override void OnPurchase(StoreProduct product)
        {
            base.OnPurchase(product);
            if (IsStarterPack)
            {
                Singleton<UpsellController>.Instance.HasPurchasedStarterPack = true;

                ToggleButtonVisibility(false);
            }
            else
            {   
                Singleton<UserPropertyTracking>.Instance.CharacterPurchasedWithMoney(m_CurrentCharacterPack.Key);

                PurchaseUtilities.UnlockCharacter(m_CurrentCharacterPack.Character);
                FinishPack(true);

            }
            GameEventDispatcher.DispatchEvent(new BaseGameEvent() { Key = "STARTER_PACK_PURCHASE_EVENT_KEY" });
        }

        /// <summary>
        /// Leaves the text empty when there is no countdown. The timer is restarted only when a
        /// timer text is assigned, so without one the refresh loop stops.
        /// </summary>
        protected void RefreshTimerVisuals()
        {
            if (m_Timer != null)
            {
                if (TimeLeftForCurrentPack.HasValue)
                {
                    m_Timer.text = EventManager.FormatTime((float)TimeLeftForCurrentPack.Value.TotalSeconds);
                }
                else
                {
                    m_Timer.text = string.Empty;
                }
                

                m_RefreshTimer.Start();
            }    
        }
        /// <summary>
        /// Fetches the current pack and renames the game object, the pack controller and, when
        /// scroll data is set, the scroll item, so all of them carry StorePackName. The
        /// StorePackController and ScrollDataItem are looked up on this same object.
        /// </summary>
        private void AssignCurrentCharacterPack()
        {
            m_CurrentCharacterPack = SingletonComponent<CharacterPackManager>.Instance.GetCurrentCharacterPackData();
            gameObject.name = StorePackName;
            GetComponent<StorePackController>().PackName = StorePackName;

            if (m_ScrollData != null)
            {
                GetComponent<ScrollDataItem>().ItemId = StorePackName;
            }
        }
        /// <summary>
        /// Tells the manager the pack ended, bought or not, and fetches the next one. Only an
        /// expiry triggers the animated refresh here.
        /// </summary>
        private void FinishPack(bool isPass)
        {
            SingletonComponent<CharacterPackManager>.Instance.FinishPack(m_CurrentCharacterPack, isPass);
            AssignCurrentCharacterPack();
            if (!isPass)
            {
                TriggerPackRefreshForNewCharacter();
            }
        }

        /// <summary>
        /// Does nothing for the starter pack. Each visual part is updated only if its reference is
        /// assigned.
        /// </summary>
        private void AssignCharacterVisuals()
        {
            if (m_CurrentCharacterPack == null) { return; }
        

            if (m_LimitedTimeOfferLayout != null)
            {
                m_LimitedTimeOfferLayout.gameObject.SetActive(TimeLeftForCurrentPack.HasValue);
            }
            if (m_CharacterName != null)
            {
                // The name data and, below, the color ramp are looked up in static CarUtilities
                // tables by the pack's character.
                CarUtilities.CharacterNameData carNameData = CarUtilities.CAR_NAME_DATA[m_CurrentCharacterPack.Character];
                m_CharacterName.ChangeCharacterData(carNameData.AtlasIndex, carNameData.SpriteID);
            }

            /// Update the corresonding portrait to the associated character pack
            if (m_CharacterPortrait != null)
            {
                // Example: an asset name X gives the path
                // SpriteAtlases/InGame/Characters/X/CharacterSelect_X/CharacterSelect_XData,
                // loaded from the bumblebee_resources bundle. Sprite 1 of that atlas is the
                // portrait and sprite 0 is the car.
                string carToPath = m_CurrentCharacterPack.Character.ToString().EnumToAssetName();

                string spriteRootAssetPath = string.Format("SpriteAtlases/InGame/Characters/{0}/CharacterSelect_{1}/CharacterSelect_{1}Data", carToPath, carToPath);
                AlriLixAtlasData data = AssetBundleHelper.Instance.GetAssetFromBundle<AlriLixAtlasData>
                    ("bumblebee_resources", spriteRootAssetPath);

                m_CharacterPortrait.SwitchCollectionAndSprite(data, 1);
                if (m_CharacterCar != null)
                {
                    m_CharacterCar.SwitchCollectionAndSprite(data, 0);
                }

                if (m_CharacterPortraitMaterial != null)
                {
                    // Copies the portrait's current texture into the assigned material before
                    // swapping that material in, so the portrait keeps its sprite image.
                    m_CharacterPortraitMaterial.mainTexture = m_CharacterPortrait.MeshRenderer.material.mainTexture;
                    m_CharacterPortrait.MeshRenderer.material = m_CharacterPortraitMaterial;
                }
            }


            if (m_CharacterLevelColorRamp != null && m_LevelBackSprite != null && m_LevelFrontSprite != null)
            {
                PlayerCarsDataManager carData = SingletonComponent<PlayerCarsDataManager>.Instance;
                int carStartingLevel = carData.Config.Cars[m_CurrentCharacterPack.Character].StartLevel;

                // Example: start level 2 selects the front sprite LV2_Grayscale. Because 2 lies
                // between 1 and the array length, it also selects the back sprite at index 1.
                string carStartLevel1Index = string.Format("LV{0}_Grayscale", carStartingLevel);
                m_LevelFrontSprite.SwitchSprite(carStartLevel1Index);
                if (carStartingLevel >= 1 && carStartingLevel <= CarUtilities.EVOLVE_BACK_SPRITE_NAMES.Length)
                {
                    string carStartLevel1BackGroundIndex = CarUtilities.EVOLVE_BACK_SPRITE_NAMES[carStartingLevel - 1];
                    m_LevelBackSprite.SwitchSprite(carStartLevel1BackGroundIndex);
                }
                m_CharacterLevelColorRamp.SetProfile(CarUtilities.CAR_TO_COLORAMP[m_CurrentCharacterPack.Character]);

            }
        }

        
        /// <summary>
        /// Stops the refresh timer and shrinks the anchor to zero after the delay. While the entry
        /// is hidden, it rebuilds the visuals, buy button and visibility for the new pack, then
        /// grows the anchor back to full size. RefreshTimerVisuals restarts the timer midway.
        /// Without an animation anchor nothing happens, including the rebuild.
        /// </summary>
        private IEnumerator AnimateNewCharacterPack()
        {
            if (m_AnimationAnchor != null)
            {
                m_RefreshTimer.Stop();
                yield return m_AnimationAnchor.DOScale(0, NEW_CHARACTER_ANIMATION_IN_TIME).SetEase(Ease.InOutCirc).SetDelay(NEW_CHARACTER_ANIMATION_DELAY_TIME).WaitForCompletion();

                m_AnimationAnchor.localScale = Vector2.one;


                AssignCharacterVisuals();

                InitializePack();
                SetupBuyButton(StorePackName);
                ToggleButtonVisibility(true);

                m_CharacterPackVisualAnchor.gameObject.SetActive(!IsStarterPack);
                m_StarterPackVisualAnchor.gameObject.SetActive(IsStarterPack);

                RefreshTimerVisuals();

                m_AnimationAnchor.localScale = Vector2.zero;
                yield return m_AnimationAnchor.DOScale(1, NEW_CHARACTER_ANIMATION_OUT_TIME).SetEase(Ease.InOutCirc).WaitForCompletion();
            }
        }
        /// <summary>
        /// The outline is re-rendered after the title text changes.
        /// </summary>
        private void SetTitle()
        {
            if (m_StarterPackTitle != null)
            {
                m_StarterPackTitle.UpdateText(LocalizationManager.Instance.GetLocalizedString("STORE_STARTERPACK_NAME"));
                m_StarterPackTitleOutline.Render();
            }
        }
    }
}
