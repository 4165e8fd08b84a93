using System;
using System.Security.Cryptography;
using System.Text;

namespace Ivy.Common.Framework.GeneralUtility
{
    /// <summary>
    /// Static helpers for strings kept in configuration.
    /// </summary>
    public class StringUtility
    {
        /// <summary>
        /// Turns a stored value back into plain text: the value is the Base64 text of the UTF-8 bytes
        /// protected with the data protection API for the local machine, with no entropy.
        /// </summary>
        public static string DecryptString(string pEncryptedString)
        {
            byte[] lProtectedBytes = Convert.FromBase64String(pEncryptedString);
            byte[] lPlainBytes = ProtectedData.Unprotect(lProtectedBytes, null, DataProtectionScope.LocalMachine);

            return Encoding.UTF8.GetString(lPlainBytes);
        }
    }
}
