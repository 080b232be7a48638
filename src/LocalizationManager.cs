using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's texts in the player's language, read from the table Resources/Localization/Strings
/// (language code → key → text). A key that has no text is shown as the key itself.
/// </summary>
public class LocalizationManager : Singleton<LocalizationManager>
{
    private const string STRINGS_RESOURCE_PATH = "Localization/Strings";
    private const string DEFAULT_LANGUAGE_CODE = "EN";

    private static readonly Dictionary<SystemLanguage, string> LANGUAGE_CODES = new Dictionary<SystemLanguage, string>
    {
        { SystemLanguage.Afrikaans, "AF" },
        { SystemLanguage.Arabic, "AR" },
        { SystemLanguage.Basque, "EU" },
        { SystemLanguage.Belarusian, "BE" },
        { SystemLanguage.Bulgarian, "BG" },
        { SystemLanguage.Catalan, "CA" },
        { SystemLanguage.Chinese, "ZH_HANS" },
        { SystemLanguage.ChineseSimplified, "ZH_HANS" },
        { SystemLanguage.ChineseTraditional, "ZH_HANT" },
        { SystemLanguage.Czech, "CS" },
        { SystemLanguage.Danish, "DA" },
        { SystemLanguage.Dutch, "NL" },
        { SystemLanguage.English, "EN" },
        { SystemLanguage.Estonian, "ET" },
        { SystemLanguage.Faroese, "FO" },
        { SystemLanguage.Finnish, "FI" },
        { SystemLanguage.French, "FR" },
        { SystemLanguage.German, "DE" },
        { SystemLanguage.Greek, "EL" },
        { SystemLanguage.Hebrew, "HE" },
        { SystemLanguage.Hungarian, "HU" },
        { SystemLanguage.Icelandic, "IS" },
        { SystemLanguage.Indonesian, "ID" },
        { SystemLanguage.Italian, "IT" },
        { SystemLanguage.Japanese, "JA" },
        { SystemLanguage.Korean, "KO" },
        { SystemLanguage.Latvian, "LV" },
        { SystemLanguage.Lithuanian, "LT" },
        { SystemLanguage.Norwegian, "NO" },
        { SystemLanguage.Polish, "PL" },
        { SystemLanguage.Portuguese, "PT" },
        { SystemLanguage.Romanian, "RO" },
        { SystemLanguage.Russian, "RU" },
        { SystemLanguage.SerboCroatian, "SH" },
        { SystemLanguage.Slovak, "SK" },
        { SystemLanguage.Slovenian, "SL" },
        { SystemLanguage.Spanish, "ES" },
        { SystemLanguage.Swedish, "SV" },
        { SystemLanguage.Thai, "TH" },
        { SystemLanguage.Turkish, "TR" },
        { SystemLanguage.Ukrainian, "UK" },
        { SystemLanguage.Vietnamese, "VI" }
    };

    private Dictionary<string, string> m_Strings;
    private string m_Language;

    /// <summary>
    /// The code of the language the texts are shown in ("EN", "FR", "ZH_HANT"...).
    /// </summary>
    public string Language
    {
        get { return m_Language; }
    }

    public SystemLanguage CurrentSystemLanguage
    {
        get { return Application.systemLanguage; }
    }

    public bool UseCustomLocale { get; set; }

    public string CustomLocale { get; set; }

    /// <summary>
    /// Reads the table and picks the device's language, or English when the table has no texts for it.
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();

        Dictionary<string, Dictionary<string, string>> tables = null;
        TextAsset table = Resources.Load<TextAsset>(STRINGS_RESOURCE_PATH);
        if (table != null)
        {
            tables = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(table.text);
        }
        else
        {
            Debug.LogError("LocalizationManager: no string table at Resources/" + STRINGS_RESOURCE_PATH);
        }

        if (tables == null)
        {
            tables = new Dictionary<string, Dictionary<string, string>>();
        }

        m_Language = GetLanguageCodeFromSystemLanguage(CurrentSystemLanguage, DEFAULT_LANGUAGE_CODE);
        if (!tables.TryGetValue(m_Language, out m_Strings))
        {
            m_Language = DEFAULT_LANGUAGE_CODE;
            tables.TryGetValue(m_Language, out m_Strings);
        }
    }

    /// <summary>
    /// The text of the key in the current language, or the key itself when the table has no text for it.
    /// </summary>
    public string GetLocalizedString(string key)
    {
        string text;
        if (key != null && m_Strings != null && m_Strings.TryGetValue(key, out text))
        {
            return text;
        }

        return key;
    }

    /// <summary>
    /// The language code of a system language, or <paramref name="fallback"/> for a language that has none.
    /// </summary>
    public string GetLanguageCodeFromSystemLanguage(SystemLanguage language, string fallback)
    {
        string code;
        if (LANGUAGE_CODES.TryGetValue(language, out code))
        {
            return code;
        }

        return fallback;
    }
}
