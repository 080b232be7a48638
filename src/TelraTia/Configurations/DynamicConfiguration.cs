namespace TelraTia.Configurations
{
    using System;

    using TelraTia.JsonUtilities;

    using UnityEngine;

    /// <summary>
    /// A configuration asset read from JSON. <see cref="Load"/> reads its default data, the file
    /// Resources/Configs/&lt;Key&gt;.json; each (re)load ends with <see cref="LoadFromJsonFile"/> and raises
    /// <see cref="Updated"/>.
    /// </summary>
    public abstract class DynamicConfiguration : ScriptableObject
    {
        private const string DEFAULT_DATA_PATH = "Configs/{0}";

        #region Events

        public event Action<DynamicConfiguration> Updated;

        #endregion

        /// <summary>
        /// The name of the configuration's data file.
        /// </summary>
        protected abstract string Key { get; }

        /// <summary>
        /// Loads the default data and applies it. Without a data file the configuration gets a null file.
        /// </summary>
        public void Load()
        {
            JSONFile configuration = null;

            TextAsset data = Resources.Load<TextAsset>(string.Format(DEFAULT_DATA_PATH, Key));
            if (data != null)
            {
                configuration = CreateInstance<JSONFile>();
                configuration.FromJson(data.text);
            }
            else
            {
                Debug.LogWarning(string.Format("{0}: no data file {1}", GetType().Name, string.Format(DEFAULT_DATA_PATH, Key)));
            }

            Reload(configuration);
        }

        /// <summary>
        /// Applies the configuration file and tells the listeners.
        /// </summary>
        protected virtual void Reload(JSONFile configuration)
        {
            LoadFromJsonFile(configuration);

            if (Updated != null)
            {
                Updated(this);
            }
        }

        /// <summary>
        /// Reads the configuration's values from the file (null when there is none).
        /// </summary>
        protected virtual void LoadFromJsonFile(JSONFile jsonFile)
        {
        }
    }
}
