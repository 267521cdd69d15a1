using System;

namespace ElraRen.GeneralClasses
{
    /// <summary>
    /// Key and decryption of an encrypted connection string. Neither is available in this build:
    /// keep ConnectionStringEncrypted off and write the connection string in plain form.
    /// </summary>
    public static class Hashing
    {
        private const string NotSupportedMessage = "Encrypted connection strings are not supported; set ConnectionStringEncrypted to 0.";

        public static byte[] GetHashKeyBytes()
        {
            throw new NotSupportedException(NotSupportedMessage);
        }

        public static string Decrypt(byte[] key, string cipherText)
        {
            throw new NotSupportedException(NotSupportedMessage);
        }
    }
}
