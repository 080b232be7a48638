/*
 * Singleton front end to EntityAttributesConfiguration. Initialize creates and loads the
 * configuration, GetObjectAttribute hands out per-entity attributes scaled for the current
 * difficulty, and Reload loads the same instance again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TelraTia.JsonUtilities;
using TelraTia.Extensions;

namespace TelraTia.BBDrift.Configs
{
    public class EntityAttributesDataManager : Singleton<EntityAttributesDataManager>
    {
        private EntityAttributesConfiguration m_Config;       
        public List<float> DifficultyRampsSecondsRequirements { get
            {
                return m_Config.DifficultyRampsSecondsRequirements;
            }
        }
        /// <summary>
        /// Each call scales a fresh copy of the stored struct, so the table stays unscaled and
        /// repeated calls never compound; the scaling also calls
        /// BossDataManager.UpdateDifficultyLevel. A null, empty or unknown key returns
        /// DefaultAttributeData, which is not scaled.
        /// </summary>
        public EntityAttributesConfiguration.EntityAttributesData GetObjectAttribute(string objectKey, int stateDifficulty = 0)
        {
            if (!String.IsNullOrEmpty(objectKey) && m_Config.EntityAttributesTable.ContainsKey(objectKey))
            {
                var attributeData = m_Config.EntityAttributesTable[objectKey];
                attributeData.LoadProgressionTableOverride(m_Config.GlobalEntityScaling, stateDifficulty );
                return attributeData;
            }
            else
            {
                return EntityAttributesConfiguration.DefaultAttributeData();
            }
        }

        public void Reload()
        {
            if (m_Config != null)
            {
                m_Config.Load();
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            m_Config = ScriptableObject.CreateInstance<EntityAttributesConfiguration>();
            m_Config.Load();
        }
    }


}
