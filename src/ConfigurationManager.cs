using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The local settings of this build, read by <see cref="Initialize"/> from Resources/Settings/LocalSettings
/// (key → value). <see cref="Instance"/> creates the manager on first use; the caller initializes it.
/// </summary>
public class ConfigurationManager
{
    private const string SETTINGS_RESOURCE_PATH = "Settings/LocalSettings";

    private static ConfigurationManager m_Instance;

    private Dictionary<string, object> m_Values = new Dictionary<string, object>();

    public static ConfigurationManager Instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = new ConfigurationManager();
            }

            return m_Instance;
        }
    }

    public static bool IsInstanceNull
    {
        get { return m_Instance == null; }
    }

    public void Initialize()
    {
        TextAsset settings = Resources.Load<TextAsset>(SETTINGS_RESOURCE_PATH);
        if (settings != null)
        {
            m_Values = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(settings.text) ?? new Dictionary<string, object>();
        }
    }

    /// <summary>
    /// The setting's value, or <paramref name="def"/> when the settings have no bool under the key.
    /// </summary>
    public bool GetBoolValue(string key, bool def)
    {
        object value;
        if (m_Values.TryGetValue(key, out value) && value is bool)
        {
            return (bool)value;
        }

        return def;
    }
}
