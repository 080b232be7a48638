/*
 * Joins path parts with Path.Combine from left to right, starting from an empty string. A single
 * part is returned unchanged, no parts give an empty string, and a rooted part discards the parts
 * before it.
 */
using System.IO;

namespace TelraTia.Extensions
{
    public static class PathHelper
    {
        public static string Combine(params string[] paths)
        {
            string result = string.Empty;

            if (paths.Length == 1)
            {
                result = paths[0];
            }
            else
            {
                for (int i = 0; i < paths.Length; i++)
                {
                    result = Path.Combine(result, paths[i]);
                }
            }
            return result;
        }
    }
}
