using System.Security.Cryptography;

namespace ZENDAVO.ULogin
{
    public static class bl_StringUtility
    {
        private const string KeyChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        /// <summary>
        /// A random key of letters and digits with the given length.
        /// </summary>
        public static string GenerateKey(int length)
        {
            return RandomNumberGenerator.GetString(KeyChars, length);
        }
    }
}
