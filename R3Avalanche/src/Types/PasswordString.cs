using System;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A password in the encrypted text form that the database stores; ToString gives that text
    /// and DecryptText turns it back.
    /// </summary>
    public class PasswordString
    {
        private const string STORAGE_KEY = "R3.Avalanche.PasswordString";

        private readonly string storedText;

        public PasswordString(string password)
        {
            storedText = Convert.ToBase64String(VolatileEncryptedString.Encrypt(password ?? "", STORAGE_KEY));
        }

        /// <summary>
        /// A null or empty stored text gives an empty password.
        /// </summary>
        public static string DecryptText(string storedText)
        {
            if (string.IsNullOrEmpty(storedText)) return "";
            return VolatileEncryptedString.Decrypt(Convert.FromBase64String(storedText), STORAGE_KEY);
        }

        public override string ToString()
        {
            return storedText;
        }
    }
}
