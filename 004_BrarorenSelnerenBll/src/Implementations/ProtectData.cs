using System;
using System.Security.Cryptography;
using System.Text;

namespace Braroren.Selneren.Bll.Implementations
{
    /// <summary>
    /// Protects text for the current Windows user (DPAPI) and returns it as Base64.
    /// </summary>
    public static class ProtectData
    {
        public static string Encrypt(string text)
        {
            var data = ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        public static string Decrypt(string text)
        {
            var data = ProtectedData.Unprotect(Convert.FromBase64String(text), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(data);
        }
    }
}
