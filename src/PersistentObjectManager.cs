/*
 * Lazily creates and owns two menu objects, a navigation bar and a Megatron dialogue panel, each
 * loaded as a prefab from the "bumblebee_resources" bundle. The first read of either property
 * instantiates the prefab as a child of this manager, and later reads return the same instance.
 * The Unload methods destroy the instance and clear the reference, so the next read builds a fresh
 * one.
 */
using UnityEngine;
using TelraTia.BBDrift.GameModes.Bosses;

public class PersistentObjectManager : SingletonComponent<PersistentObjectManager>
{
    private const string NAV_BAR_PREFAB_PATH = "Prefabs/Menus/PersistentNavBar";

    private const string MEGATRON_PANEL_PREFAB_PATH = "Prefabs/Menus/MegatronDialoguePanel";

    private NavBarUI m_NavBarUI;

    private MegatronDialoguePanel m_MegatronDialoguePanel;

    public NavBarUI PersistentNavBarUI
    {
        get
        {
            // Unity's null check also treats a destroyed object as null, so a nav bar destroyed
            // elsewhere is rebuilt here rather than returned.
            if (m_NavBarUI == null)
            {
                // Parenting under this manager keeps the nav bar alive for as long as the manager
                // itself persists.
                m_NavBarUI = Instantiate(
                    AssetBundleHelper.Instance.GetAssetFromBundle<NavBarUI>(
                        "bumblebee_resources",
                        NAV_BAR_PREFAB_PATH,
                        false
                    ),
                    transform
                );
            }

            return m_NavBarUI;
        }
    }

    public MegatronDialoguePanel MegatronDialoguePanel
    {
        get
        {
            if (m_MegatronDialoguePanel == null)
            {
                m_MegatronDialoguePanel = Instantiate(
                    AssetBundleHelper.Instance.GetAssetFromBundle<MegatronDialoguePanel>(
                        "bumblebee_resources",
                        MEGATRON_PANEL_PREFAB_PATH,
                        false
                    ),
                    transform
                );
            }

            return m_MegatronDialoguePanel;
        }
    }

    public void UnLoadPersistentNavBar()
    {
        if (m_NavBarUI != null)
        {
            Destroy(m_NavBarUI.gameObject);
            // Clearing the field right away means the next property read creates a new instance,
            // even though Destroy only finishes at the end of the frame.
            m_NavBarUI = null;
        }
    }

    public void UnloadMegatronPanel()
    {
        if (m_MegatronDialoguePanel != null)
        {
            Destroy(m_MegatronDialoguePanel.gameObject);
            // Cleared for the same reason as the nav bar, so the next MegatronDialoguePanel read
            // makes a new panel.
            m_MegatronDialoguePanel = null;
        }
    }
}
