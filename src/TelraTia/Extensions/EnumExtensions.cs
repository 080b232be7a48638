/*
 * Converts between upper snake case and Pascal case so enum member names can be matched against
 * asset names. EnumToAssetName lowercases the text, splits it on underscores and capitalizes each
 * piece. AssetNameToEnum uppercases letters and inserts an underscore before an uppercase letter
 * or non-letter that follows a letter.
 */
using System;

namespace TelraTia.Extensions
{
    /// <summary>
    /// <para>
    /// Source: <a href="http://answers.unity3d.com/questions/1076563/passing-the-names-of-hard-coded-enumerations-to-re-2.html">answers.unity3d</a>
    /// </para>
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// Converts a string format like "WILD_MAILER" to "WildMailer"
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string EnumToAssetName(this string s)
        {
            string enumName = s;
            // Lowercasing first means only the first letter of each piece ends up uppercase:
            // "WILD_MAILER" gives "wild" and "mailer", then "WildMailer". Empty pieces from
            // doubled or edge underscores are skipped.
            string[] tokens = enumName.ToLower().Split('_');

            string assetName = string.Empty;
            for (int i = 0; i < tokens.Length; i++)
            {
                if (tokens[i].Length > 0)
                {
                    assetName += Char.ToUpper(tokens[i][0]);
                    if (tokens[i].Length > 1)
                    {
                        assetName += tokens[i].Substring(1);
                    }
                }
            }
            return assetName;
        }

        /// <summary>
        /// Converts a string format like "WildMailer" to "WILD_MAILER" for enum name comparison
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string AssetNameToEnum(this string s)
        {
            string assetName = s;
            bool wasLastCharLetter = false;
            string enumName = string.Empty;
            for (int i = 0; i < assetName.Length; i++)
            {
                if (i > 0 && wasLastCharLetter)
                {
                    // For "Level2" the digit follows a letter, so "_2" is added, giving "LEVEL_2";
                    // in "2D" the "D" follows a non-letter and gets no underscore. Consecutive
                    // capitals are split too, so "HUD" becomes "H_U_D".
                    if (!char.IsLetter(assetName[i]) || char.IsUpper(assetName[i]))
                    {
                        enumName += "_" + assetName[i];
                        wasLastCharLetter = char.IsLetter(assetName[i]);
                        continue;
                    }
                }
                enumName += char.ToUpper(assetName[i]);
                wasLastCharLetter = char.IsLetter(assetName[i]);
            }
            return enumName;
        }
    }
}
