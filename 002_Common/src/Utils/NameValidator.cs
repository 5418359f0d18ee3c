/*
 * Extension methods that check directory and image file names against fixed character whitelists.
 */
using System.Text.RegularExpressions;

namespace Common.Utils
{
    public static class NameValidator
    {
        /// <summary>
        /// The star quantifier lets an empty name pass, and only letters, digits, _, -, + and ! are
        /// allowed.
        /// </summary>
        private static readonly Regex ValidDirectoryName =
            new Regex(@"^[a-zA-Z0-9_\-\+\!]*$");

        /// <summary>
        /// The extension match is case-sensitive, so .JPG fails.
        /// </summary>
        private static readonly Regex ValidFileName =
            new Regex(@"^[a-zA-Z0-9_\-\+\!]*\.(jpg|bmp|png)$");

        public static bool ValidateDirectoryName(this string name)
        {
            return ValidDirectoryName.IsMatch(name);
        }

        public static bool ValidateFileName(this string name)
        {
            return ValidFileName.IsMatch(name);
        }
    }
}
