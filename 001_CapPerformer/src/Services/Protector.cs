using System;
using System.Security.Cryptography;
using System.Text;

namespace CapPerformer.Services
{
    /// <summary>
    /// Uses Windows data protection with CurrentUser scope, so the data only decrypts for the same
    /// Windows user.
    /// </summary>
    public static class Protector
    {
        private static readonly byte[] AdditionalEntropy = { 0, 0, 0, 0, 0, 0 } ;

        public static byte[] Protect(string value)
        {
            return Protect(Encoding.UTF8.GetBytes(value));
        }

        public static byte[] Protect(byte[] data)
        {
            return ProtectedData.Protect(data, AdditionalEntropy, DataProtectionScope.CurrentUser);
        }

        /// <summary>
        /// Any failure returns an empty array, so a password that cannot be decrypted reads as
        /// empty.
        /// </summary>
        public static byte[] Unprotect(byte[] data)
        {
            try
            {
                return ProtectedData.Unprotect(data, AdditionalEntropy, DataProtectionScope.CurrentUser);
            }
            catch (Exception)
            {
                return new byte[0];
            }
        }
        
        public static string UnprotectAsString(byte[] data)
        {
            return Encoding.UTF8.GetString(Unprotect(data));
        }
    }
}
