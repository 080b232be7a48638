/*
 * Configuration that reloads itself when Swrve initializes and lets Swrve data adjust each loaded
 * file. While enabled it listens for the Swrve initialized callback, and the handler passes a
 * clone of the current file, or a new empty one, to Reload. Preprocess hands each file to
 * UpdateFromSwrve, along with the Swrve resource version when versioned resources are on.
 */
namespace TelraTia.Configurations
{
    using System;

    using Swrve.ResourceManager;

    using TelraTia.Configurations.Filtering;
    using TelraTia.DataServerClientModule.Extensions;
    using TelraTia.JsonUtilities;

    using UnityEngine;

    public abstract class SwrveDynamicConfiguration : FilterableConfiguration
    {
        #region Events

        /// <summary>
        /// Marked obsolete with error set, so any use is a compile error whose message points to
        /// Updated.
        /// </summary>
        [Obsolete("UpdatedFromSwrve is obsolete and will be removed. Use Updated instead.", true)]
        public event Action<SwrveDynamicConfiguration> UpdatedFromSwrve;

        #endregion

        public bool UseVersionedResources
        {
            get
            {
                return m_UseVersionedResources;
            }
            set
            {
                m_UseVersionedResources = value;
            }
        }

        [Obsolete("UseVersionedSwrveResources is obsolete and will be removed. Use UseVersionedResources instead.", true)]
        protected virtual bool UseVersionedSwrveResources
        {
            get { return UseVersionedResources; }
        }

        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable means a disabled object keeps no handler
        /// and re-enabling it does not add a second one.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

            SwrveComponent.m_OnSwrveInitialized += OnSwrveResourcesUpdated;
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            SwrveComponent.m_OnSwrveInitialized -= OnSwrveResourcesUpdated;
        }

        protected override void Preprocess(JSONFile configuration)
        {
            base.Preprocess(configuration);

            if (configuration != null)
            {
                string version = null;
                // A null version is passed when versioning is off or when no version is available.
                if (m_UseVersionedResources)
                {
                    version = GetResourceVersion();
                }

                // Preprocess data itself for Swrve-specific data
                configuration.UpdateFromSwrve(version);
            }
        }

        [Obsolete("OnSwrveUpdatedJsonFile() is obsolete. Use LoadFromJsonFile() instead.", true)]
        protected virtual void OnSwrveUpdatedJsonFile(JSONFile configuration)
        {
        }

        /// <summary>
        /// Returns null unless the Swrve component exists, its SDK is set and initialised, and it
        /// has a resource manager.
        /// </summary>
        private static string GetResourceVersion()
        {
            string version = null;
            
            if (!SwrveComponent.IsInstanceNull)
            {
                SwrveSDK sdk = SwrveComponent.Instance.SDK;
                if (sdk != null && sdk.Initialised)
                {
                    SwrveResourceManager deviceInfo = sdk.ResourceManager;
                    if (deviceInfo != null)
                    {
                        version = deviceInfo.ResourceVersion;
                    }
                }
            }
            
            return version;
        }

        /// <summary>
        /// A new empty JSONFile is created when nothing is loaded yet, so Reload always receives a
        /// non-null file.
        /// </summary>
        private void OnSwrveResourcesUpdated()
        {
            JSONFile configuration = null;

            if (m_Configuration == null)
            {
                configuration = ScriptableObject.CreateInstance<JSONFile>();
            }
            else
            {
                configuration = m_Configuration.Clone();
            }

            Reload(configuration);
        }

        #region Member Data

        /// <summary>
        /// Defaults to true, so versioned resources are used unless they are turned off.
        /// </summary>
        private bool m_UseVersionedResources = true;

        #endregion
    }
}
