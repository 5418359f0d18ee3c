using Microsoft.Win32;

namespace CapPerformer.Other
{
    /// <summary>
    /// Values kept under the current user's registry key of the program.
    /// </summary>
    public static class RegistrySettings
    {
        private const string KeyPath = @"Software\CapPerformer";

        /// <summary>
        /// A missing value gives the type's default.
        /// </summary>
        public static T Get<T>(string name)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                return key?.GetValue(name) is T value ? value : default(T);
            }
        }

        public static void Set(string name, object value, RegistryValueKind valueKind)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                key.SetValue(name, value, valueKind);
            }
        }
    }
}
