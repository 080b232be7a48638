/*
 * Draws a centered debug panel, while DebugGUI has the GUI on, for the car PlayerCarsDataManager
 * reports as previously selected. It shows the car's evolution level, its health, boost and weapon
 * data, and then one action area. A locked car gets an unlock button, an evolvable car gets an
 * evolve button, and any other car gets a row per stat with an upgrade button where upgrading is
 * allowed. Clicks call the managers directly.
 */
using UnityEngine;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Configs;

public class CharacterSelectDebugGUI : MonoBehaviour
{
	void OnGUI()
	{
		if (DebugGUI.Instance.IsGUIOn)
		{
			//show current state for player upgrades
			TelraTia.BBDrift.CarUtilities.eCars previouslySelectedCar = PlayerCarsDataManager.Instance.PreviouslySelectedCharacter();
			TelraTia.BBDrift.Configs.CarStatsConfiguration.CarStatConfigData carConfigData = PlayerCarsDataManager.Instance.Config.Cars[previouslySelectedCar];
			PlayerCarsDataManager.CarStats stats = PlayerCarsDataManager.Instance.GetCarStats(previouslySelectedCar);

			float width = 250f;
			// Screen.width/2 is integer division done before the float subtraction, so on a
			// 1080-pixel-wide screen the panel starts at 540 - 125 = 415.
			float left = Screen.width/2 - width/2;
			// Shows one above what CurrentEvolutionLevel returns, so a returned 0 reads as lvl 1.
			GUI.Label(new Rect(left, 50, width, 20), string.Format("{0} lvl {1}",previouslySelectedCar.ToString(), PlayerCarsDataManager.Instance.CurrentEvolutionLevel(carConfigData)+1));
			GUI.Label(new Rect(left, 75, width, 50), stats.HealthData.ToString());
			GUI.Label(new Rect(left, 100, width, 50), stats.BoostData.ToString());
			GUI.Label(new Rect(left, 150, width, 250), stats.WeaponData.ToString());

			// Row counter for the action area; it is pre-incremented before use, so the first row
			// sits at y = 400 + 50 = 450 and each later row 50 pixels lower.
			int i = 0;
			if (PlayerCarsDataManager.Instance.HasUnlockedCharacter(carConfigData) == false)
			{
				//unlock
				System.Type typeOfPurchase;
				if(GUI.Button(new Rect(left, 400 + (++i) * 50, width, 50), string.Format("Unlock for {0}E", CharacterPurchasingDataManager.Instance.GetPurchasingPriceForCharacter(previouslySelectedCar, out typeOfPurchase))))
				{
					PlayerCarsDataManager.Instance.UnlockCar(carConfigData, previouslySelectedCar, true);
				}
			}
			else if (PlayerCarsDataManager.Instance.CanEvolve(carConfigData))
			{
				if(GUI.Button(new Rect(left, 400 + (++i) * 50, width, 50), string.Format("Evolve for {0}E",PlayerCarsDataManager.Instance.NextEvolvePrice(carConfigData))))
				{
					PlayerCarsDataManager.Instance.Evolve(carConfigData);
				}
			}
			else
			{
				foreach (TelraTia.BBDrift.CarUtilities.eStat stat in System.Enum.GetValues(typeof(TelraTia.BBDrift.CarUtilities.eStat)))
				{
					GUI.Label(new Rect(left, 400 + (++i) * 50, width, 50), stat.ToString() + ", lvl " + (PlayerCarsDataManager.Instance.StatLevel(carConfigData, stat) + 1));

					if (PlayerCarsDataManager.Instance.CanUpgradeStat(carConfigData, stat))
					{
						// Uses i without incrementing it, so the button is drawn over the same row
						// rect as the stat label just above.
						if (GUI.Button(new Rect(left, 400 + i * 50, width, 50), string.Format("Upgrade {0} for {1}B", stat.ToString(), PlayerCarsDataManager.Instance.NextUpgradePrice(carConfigData, stat))))
						{
							PlayerCarsDataManager.Instance.UpgradeStat(carConfigData, stat, true);
						}
					}
				}
			}
		}
	}
}
