/*
 * Picks which character pack to offer next by walking a chain of packs in a configuration, where
 * each pack names a follow-up for pass and one for fail. Finished packs and their pass flags are
 * stored as JSON in the save system. GetCurrentCharacterPackData reloads that history on every
 * call, follows the chain past packs whose character is already unlocked, and finishes expired
 * packs as failed before trying again. Initialize must have loaded CharacterPacksConfig first,
 * since both the chain walk and the history lookup read it.
 */
using TelraTia.BBDrift.Configs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelraTia.BBDrift
{
    public class CharacterPackManager : SingletonComponent<CharacterPackManager>
    {
        public CharacterPacksConfiguration CharacterPacksConfig { get; private set; }

        private const string CHARACTER_PACK_PURCHASING_HISTORY = "CHARACTER_PACK_PURCHASING_HISTORY";
        private const string CHARACTER_PACK_WAS_SHOWN        = "CHARACTER_PACK_WAS_SHOWN_";
        private const string CHARACTER_PACK_PREVIOUS_PACK       = "CHARACTER_PACK_PREVIOUS_PACK";

        private CharacterPackPurchasingHistory m_PurchasingHistory;

        [Serializable]
        public class CharacterPackPurchasingHistory
        {
            /// <summary>
            /// Parallel to m_PreviousCharacterPackPassStatus: FinishPack appends to both lists
            /// together, so index i of each describes the same finished pack.
            /// </summary>
            public List<string> m_PreviousCharacterPackKeys           = new List<string>();
            public List<bool> m_PreviousCharacterPackPassStatus = new List<bool>();
            [JsonIgnore]
            private List<CharacterPacksConfiguration.CharacterPackData> m_PackHistory  = new List<CharacterPacksConfiguration.CharacterPackData>();

            public List<CharacterPacksConfiguration.CharacterPackData> GetPackHistory()
            {
                // The cached list is rebuilt whenever its length differs from the key list. Keys
                // not found in the configuration are dropped, which keeps the lengths unequal and
                // makes every later call rebuild again.
                if(m_PackHistory.Count != m_PreviousCharacterPackKeys.Count)
                {
                    m_PackHistory.Clear();
                    foreach(string packKey in m_PreviousCharacterPackKeys)
                    {
                        CharacterPacksConfiguration.CharacterPackData characterPack = SingletonComponent<CharacterPackManager>.Instance.CharacterPacksConfig.Data.Packs.Find(x=>x.Key == packKey);
                        if (characterPack != null)
                        {
                            m_PackHistory.Add(SingletonComponent<CharacterPackManager>.Instance.CharacterPacksConfig.Data.Packs.Find(x => x.Key == packKey));
                        }
                    }
                }

                return m_PackHistory;
            }
        }

        
        protected override void Initialize()
        {
            base.Initialize();

            CharacterPacksConfig = ScriptableObject.CreateInstance<CharacterPacksConfiguration>();
            CharacterPacksConfig.Load();
        }

        public CharacterPacksConfiguration.CharacterPackData GetCurrentCharacterPackData()
        {
            LoadSavedData();

            CharacterPacksConfiguration.CharacterPackData currentPackData = null;
            // With no history, the starting pack is both the previous pack and the current pack.
            // With history, currentPackData stays null, so the chain walk below starts from the
            // last finished pack.
            CharacterPacksConfiguration.CharacterPackData previousPack = m_PurchasingHistory.GetPackHistory().LastOrDefault();
            if(previousPack == null)
            {
                previousPack = CharacterPacksConfig.Data.Packs.Find(x => x.Key == CharacterPacksConfig.Data.StartingPackKey);
                currentPackData = previousPack;
            }

            bool passStatus = false;
            if(m_PurchasingHistory.m_PreviousCharacterPackPassStatus != null && 
                m_PurchasingHistory.m_PreviousCharacterPackPassStatus.Count > 0)
            {
                passStatus = m_PurchasingHistory.m_PreviousCharacterPackPassStatus.LastOrDefault();
            }

            if (currentPackData == null || (currentPackData != null && SingletonComponent<PlayerCarsDataManager>.Instance.HasUnlockedCharacter(currentPackData.Character)))
            {
                // Each step follows the PassKey or FailKey of the pack before it, always using the
                // last recorded pass flag. For example, if history ends with pack A passed,
                // A.PassKey is B and B's character is unlocked, the walk moves on to B.PassKey. It
                // stops at the first pack whose character is locked, or at null.
                do
                {
                    if(passStatus)
                    {
                        currentPackData = CharacterPacksConfig.Data.Packs.Find(x => x.Key == previousPack.PassKey);
                    }
                    else
                    {
                        currentPackData = CharacterPacksConfig.Data.Packs.Find(x => x.Key == previousPack.FailKey);
                    }
                    previousPack = currentPackData;
                }
                while (currentPackData != null && SingletonComponent<PlayerCarsDataManager>.Instance.HasUnlockedCharacter(currentPackData.Character));
            }

            if (currentPackData != null)
            {
                // A per-pack save key makes sure the appearance date is set only the first time a
                // given pack is returned.
                if (!SaveManager.Instance.ContainsKey(CHARACTER_PACK_WAS_SHOWN + currentPackData.Key))
                {
                    Singleton<UpsellController>.Instance.StoreCharacterPackAppearanceDate = DateTime.Now;
                    SaveManager.Instance.Save(CHARACTER_PACK_WAS_SHOWN + currentPackData.Key, true);
                }

                // A DaysAvailable of 0 or less means the pack never expires here. Otherwise, once
                // no time is left, the pack is recorded as failed and the search restarts, this
                // time continuing from that pack's FailKey.
                if (currentPackData.DaysAvailable > 0
                    && Singleton<UpsellController>.Instance.TimeLeftForStorePack(TimeSpan.FromDays(currentPackData.DaysAvailable)) <= TimeSpan.Zero)
                {
                    FinishPack(currentPackData, false);
                    return GetCurrentCharacterPackData();
                }
            }
            return currentPackData;
        }

        public void FinishPack(CharacterPacksConfiguration.CharacterPackData pack, bool isPass)
        {
            
            m_PurchasingHistory.m_PreviousCharacterPackKeys.Add(pack.Key);
            m_PurchasingHistory.m_PreviousCharacterPackPassStatus.Add(isPass);

            SaveManager.Instance.Save(CHARACTER_PACK_PURCHASING_HISTORY, JsonConvert.SerializeObject(m_PurchasingHistory));
        }

        private void LoadSavedData()
        {
            // When nothing is saved or the saved text deserializes to null, an empty history is
            // used.
            m_PurchasingHistory = JsonConvert.DeserializeObject<CharacterPackPurchasingHistory>(SaveManager.Instance.Load(CHARACTER_PACK_PURCHASING_HISTORY, string.Empty));
            if(m_PurchasingHistory == null)
            {
                m_PurchasingHistory = new CharacterPackPurchasingHistory();
            }
        }
    }
}
