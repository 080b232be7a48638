/*
 * Holds the double-currency settings, read under the server key DoubleCurrencyConfig into one
 * ActiveConfig struct. Its two lists pair a crystal count with a show percentage, one list for ad
 * watchers and one for ad skippers.
 */
using System.Collections.Generic;
using TelraTia.BBDrift.Common;
using TelraTia.JsonUtilities;

public class DoubleCurrencyConfiguration : ABTestableConfiguration
{

    public const string DATA_SERVER_CLIENT_KEY = "DoubleCurrencyConfig";


    public DoubleCurrencyConfig ActiveConfig;

    public struct CrystalSpawnChance
    {
        public int CrystalsEarned;
        public float ShowPercentage;
    }

    public struct DoubleCurrencyConfig
    {
        public List<CrystalSpawnChance> AdWatcher;
        public List<CrystalSpawnChance> AdSkipper;
        public int DoubleCurrencyLoopAmount;
        public int DoubleCurrencyTimeSpan;

    }

    public override string Filename
    {
        get
        {
            return DATA_SERVER_CLIENT_KEY;
        }
    }

    protected override bool CanRefresh
    {
        get
        {
            return true;
        }
    }


    protected override void LoadFromJsonFile(JSONFile jsonFile)
    {
        // A null file leaves ActiveConfig as it was, which before any load is the default struct
        // with null lists.
        if (jsonFile != null)
        {
            this.ActiveConfig = JsonConvert.Deserialize<DoubleCurrencyConfig>(jsonFile.ToJson());
        }
    }
}
