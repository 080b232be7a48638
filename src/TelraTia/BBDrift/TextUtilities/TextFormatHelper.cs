using System.Globalization;

namespace TelraTia.BBDrift.TextUtilities
{
    /// <summary>
    /// Text formatting that follows the player's culture.
    /// </summary>
    public static class TextFormatHelper
    {
        /// <summary>
        /// Upper case by the rules of the current culture (the dotted capital İ of Turkish, for one).
        /// </summary>
        public static string ToCultureUpper(this string text)
        {
            return text.ToUpper(CultureInfo.CurrentCulture);
        }
    }
}
