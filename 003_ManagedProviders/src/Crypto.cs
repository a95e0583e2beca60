/*
 * Round-trips a string through Windows DPAPI in the current user scope: Encrypt copies the UTF-16
 * chars as raw bytes, protects them with the fixed entropy and returns Base64, and Decrypt
 * reverses each step.
 */
using System;
using System.Security.Cryptography;

namespace ManagedProviders
{
    internal static class Crypto
    {
        static readonly byte[] _entropyBytes = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        static public string Encrypt(string input)
        {
            // Null or empty input gives an empty string without calling DPAPI.
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }
            // Two bytes per char, so "ab" becomes 4 bytes; BlockCopy copies raw memory and applies
            // no text encoding.
            var encrypted = new byte[input.Length * 2];
            Buffer.BlockCopy(input.ToCharArray(), 0, encrypted, 0, encrypted.Length);

            return Convert.ToBase64String(ProtectedData.Protect(encrypted, _entropyBytes, DataProtectionScope.CurrentUser));
        }

        public static string Decrypt(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }
            var decrypted = ProtectedData.Unprotect(Convert.FromBase64String(input), _entropyBytes, DataProtectionScope.CurrentUser);
            var result = new char[decrypted.Length / 2];
            Buffer.BlockCopy(decrypted, 0, result, 0, decrypted.Length);

            return new String(result);
        }
    }
}
