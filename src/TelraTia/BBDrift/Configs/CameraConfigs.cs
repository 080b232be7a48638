/*
 * Loads camera zoom and shake tuning from the configuration named by DATA_SERVER_CLIENT_KEY.
 * LoadFromJsonFile fills Data with JsonUtility, then parses the PercentToShake table itself into a
 * float-to-float map plus a sorted list of its keys.
 */
using System.Collections.Generic;
using TelraTia.Configurations;
using TelraTia.JsonUtilities;
using System.Collections;
using System.Globalization;
using UnityEngine;

namespace TelraTia.BBDrift.Configs
{
public class CameraConfigs : SwrveDynamicConfiguration
{
    private const string DATA_SERVER_CLIENT_KEY = "Camera";

    protected override string Key
    {
        get {
            return DATA_SERVER_CLIENT_KEY;
        }
    }

    public CameraConfiguration Data {
        get;
        private set;
    }

    public Dictionary<float, float> PercentToShake {
        get;
        private set;
    }

    public List<float> PercentToShakeKeys {
        get;
        private set;
    }

    protected override void LoadFromJsonFile(JSONFile jsonFile) {
        // JsonUtility does not fill Dictionary fields, so Data.PercentToShake stays unset and the
        // map is built by hand below.
        Data = JsonUtility.FromJson<CameraConfiguration>(jsonFile.ToJson(false));

        Hashtable values = jsonFile.Values.GetValue("PercentToShake", new Hashtable(new Dictionary<float, float>()));
        if (values != null) {
            // On reload the same collections are cleared and refilled, so references held
            // elsewhere see the new values.
            if (PercentToShake == null) {
                PercentToShake = new Dictionary<float, float>();
                PercentToShakeKeys = new List<float>();
            } else {
                PercentToShake.Clear();
                PercentToShakeKeys.Clear();
            }

            foreach (string key in values.Keys) {
                float fKey = 0f;
                // Keys are parsed with the invariant culture, so they read the same in every
                // locale; a key that fails to parse becomes 0, and two keys that parse to the same
                // number make Add throw.
                float.TryParse(key, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fKey);

                float fValue = 0.4f;
                float.TryParse(values[key].ToString(), out fValue);
                PercentToShake.Add(fKey, fValue);
                PercentToShakeKeys.Add(fKey);
            }
            // Sorted ascending: for example, keys "0.75" and "0.25" become [0.25, 0.75].
            PercentToShakeKeys.Sort();
        }
    }
}

[System.Serializable]
public class CameraConfiguration
{
    public float MinCarSpeedForZoom;
    public float MaxCarSpeedForZoom;
    public float MinZoomRatio;
    public float MaxZoomRatio;
    public float ZoomSpeed;
    public float BaseShakeDistanceRatio;
    public float BaseShakeRotationAmount;
    public float DefaultShakeTime;
    public Dictionary<float, float> PercentToShake;
}
}
