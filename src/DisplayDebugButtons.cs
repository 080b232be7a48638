/*
 * Keeps one process-wide flag for showing debug buttons, persisted through SaveManager under
 * SAVE_KEY. The getter reads it once with SaveManager.Instance.Load, passing true as the second
 * argument, and caches it. SetButtonState updates the cache and saves it. Reset changes only the
 * cached value and leaves m_IsInitialized set, so neither the saved value nor a reload is
 * affected.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisplayDebugButtons : MonoBehaviour
{
    private const string SAVE_KEY = "ShowDebug";

    private static bool m_DisplayDebugButtonsOnDev = true;
    private static bool m_IsInitialized = false;

	[SerializeField] protected Vector2 m_ScreenSpacePosition = new Vector2(0.75f, 0.0f);  // Use percentage of screen for both axis
    [SerializeField] protected Vector2 m_ScreenPercentageSize = new Vector2(0.25f, 0.1f);   // Use percentsge of screen for both axis
    [SerializeField] protected float m_FontSize = 0.02f;                                // Font size percentage of screen height

    public static bool DisplayDebugButton
    {
        get
        {
            if (!m_IsInitialized)
            {
                m_DisplayDebugButtonsOnDev = SaveManager.Instance.Load(SAVE_KEY, true);
                m_IsInitialized = true;
            }
            return m_DisplayDebugButtonsOnDev;
        }
    }

    public static void SetButtonState(bool display)
    {
        m_DisplayDebugButtonsOnDev = display;
        SaveManager.Instance.Save(SAVE_KEY, m_DisplayDebugButtonsOnDev);
    }

    public static void Reset()
    {
        m_DisplayDebugButtonsOnDev = true;
    }
}
