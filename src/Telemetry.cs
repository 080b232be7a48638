/// <summary>
/// The game's analytics events. The analytics service cannot be had here: the events are recorded nowhere.
/// </summary>
public static class Telemetry
{
    #region Main menu

    public static void MainMenu_PlayTapped()
    {
    }

    public static void MainMenu_BossTapped()
    {
    }

    public static void MainMenu_MissionTapped()
    {
    }

    #endregion

    #region Store and upsell

    public static void PurchaseEntry(string viewKey)
    {
    }

    public static void UpsellSeen(string upsell)
    {
    }

    #endregion

    #region Missions and FTUX

    public static void Mission_Completed(string missionKey)
    {
    }

    public static void FTUX_Started()
    {
    }

    public static void FTUX_Steps(TypeSafeEnum step)
    {
    }

    public static void FTUX_Completed()
    {
    }

    #endregion

    #region Characters

    public static void Character_Evolved(string character)
    {
    }

    public static void Character_Blaster_Upgraded(string character)
    {
    }

    public static void Character_Armour_Upgraded(string character)
    {
    }

    #endregion

    #region Runs

    public static void Run_Started(string character, string boss)
    {
    }

    public static void Run_Canceled(string boss)
    {
    }

    public static void Run_Failed(string character, string boss, string segment, string percent)
    {
    }

    public static void Run_Failed_BackUp(string firstCharacter, string boss, string backupCharacter, string segment)
    {
    }

    public static void Run_Completed(string character, string boss, string backupCount)
    {
    }

    public static void Run_Completed_RewardEarned()
    {
    }

    #endregion

    #region Events

    public static void Event_CrateEarned(string eventName)
    {
    }

    public static void Event_Started(string eventName)
    {
    }

    public static void Time_Cheat()
    {
    }

    #endregion
}
