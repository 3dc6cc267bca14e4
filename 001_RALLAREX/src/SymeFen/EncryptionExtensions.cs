/*
 * String extensions that encrypt and decrypt through Crypto with one constant password, so text
 * encrypted here can only be decrypted with that same constant.
 */
using System.Security.Cryptography;

namespace SymeFen
{
    public static class EncryptionExtensions
    {
        #region Constants

        /// <summary>
        /// Changing this value changes the derived key, and text already encrypted can then no
        /// longer be decrypted.
        /// </summary>
        private const string SALT = "<encryption-password-placeholder>";

        #endregion

        #region Extension methods

        public static string Encrypt(this string value)
        {
            return Crypto.Encrypt(value, SALT);
        }

        public static string Decrypt(this string value)
        {
            return Crypto.Decrypt(value, SALT);
        }

        #endregion
    }
}
