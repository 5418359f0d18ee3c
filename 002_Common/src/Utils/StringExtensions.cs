/*
 * Title-cases text under Polish culture, then strips underscores and spaces, so "red cap" becomes
 * "RedCap".
 */
using System.Globalization;

namespace Common.Utils
{
    public static class StringExtensions
    {
        public static string ToCamelCase(this string str)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(str))
                return str;

            return new CultureInfo("pl-PL", false).TextInfo.ToTitleCase(str).Replace("_", string.Empty).Replace(" ",
                string.Empty);
        }
    }
}
