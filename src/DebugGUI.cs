/*
 * Holds debug-overlay settings and builds the GUIStyles for it on a singleton component. Awake
 * reads a saved on/off flag and records the root seeded-random seed as text. The style getters
 * scale their font sizes by ScreenMultiplier.
 */
using TelraTia;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Common;
using UnityEngine;

public class DebugGUI : SingletonComponent<DebugGUI>
{
    public const float LINE_HEIGHT = 40.0f;
    public bool IsGUIOn
    {
        get { return false; }
    }

    string m_SeededRandomSeed = string.Empty;

    public float ScreenMultiplier
    {
        get { return 2.0f; }
    }

    /// <summary>
    /// Each read builds a new GUIStyle copied from the current skin's button style, so callers can
    /// change it without touching the skin. GUI.skin is only valid inside OnGUI, so read this from
    /// there. The font size is 16 scaled by ScreenMultiplier, which gives 32.
    /// </summary>
    public GUIStyle ButtonStyle
    {
        get
        {
            GUIStyle guiStyle = new GUIStyle(GUI.skin.button);
            guiStyle.fontStyle = FontStyle.Bold;
            guiStyle.wordWrap = true;
            guiStyle.fontSize = (int)(16 * ScreenMultiplier);

            return guiStyle;
        }
    }

    /// <summary>
    /// This is a copy of the skin's label style with word wrap on and left-middle alignment. The
    /// font size is the same 16 × 2 = 32 that ButtonStyle uses.
    /// </summary>
    public GUIStyle LabelStyle
    {
        get
        {
            GUIStyle guiStyle = new GUIStyle(GUI.skin.label);
            guiStyle.wordWrap = true;
            guiStyle.fontSize = (int)(16 * ScreenMultiplier);
            guiStyle.alignment = TextAnchor.MiddleLeft;

            return guiStyle;
        }
    }

    public GUIStyle TextFieldStyle
    {
        get
        {
            GUIStyle guiStyle = new GUIStyle(GUI.skin.textField);
            guiStyle.fontStyle = FontStyle.Bold;
            guiStyle.alignment = TextAnchor.MiddleRight;

            return guiStyle;
        }
    }

    bool m_IsGUIOn;

    public const string DEBUG_GUI_ON_KEY = "DEBUG_GUI_ON_KEY";

    protected override void Awake()
    {
        base.Awake();

        // The saved flag is read with false passed as the fallback.
        m_IsGUIOn = SaveManager.Instance.Load(DEBUG_GUI_ON_KEY, false);
        // The root seed is captured as a string.
        m_SeededRandomSeed = TelraTia.SeededRandom.Root.Seed.ToString();
    }
}
