/*
 * Turns backslashes into slashes and drops trailing slashes, so a\b\ becomes a/b and null stays
 * null.
 */
namespace Common.Utils
{
    public class CapPathHelper
    {
        public static string UnifyPath(string path)
        {
            return path?.Replace('\\', '/').TrimEnd('/');
        }
    }
}
