using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A table of named colour ramps. A ramp is the list of colours that the colour-ramp shader maps the grey levels of a
/// sprite to; on a material they are the colours _RampColor0, _RampColor1..., and a material without a ramp has the
/// DISABLE_COLOUR_RAMP keyword on.
/// </summary>
public class MultiColorRampData : ScriptableObject
{
    public const string RAMP_COLOR_PROPERTY_FORMAT = "_RampColor{0}";
    public const string DISABLE_COLOUR_RAMP_KEY = "DISABLE_COLOUR_RAMP";

    [Serializable]
    public class sColorRamp
    {
        public string Name;
        public Color[] Colors;
    }

    [SerializeField]
    private List<sColorRamp> m_Ramps = new List<sColorRamp>();

    /// <summary>
    /// Puts the ramp of the given name on the material; a name the table does not hold (an empty one, "No Color Ramp")
    /// turns the ramp off.
    /// </summary>
    public void ApplyRamp(string rampName, Material material)
    {
        sColorRamp ramp = m_Ramps.Find(r => r.Name == rampName);
        if (ramp == null)
        {
            material.EnableKeyword(DISABLE_COLOUR_RAMP_KEY);
            return;
        }

        material.DisableKeyword(DISABLE_COLOUR_RAMP_KEY);
        for (int i = 0; i < ramp.Colors.Length; i++)
        {
            material.SetColor(string.Format(RAMP_COLOR_PROPERTY_FORMAT, i), ramp.Colors[i]);
        }
    }
}
