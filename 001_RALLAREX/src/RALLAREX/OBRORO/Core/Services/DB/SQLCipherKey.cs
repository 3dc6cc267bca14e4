/*
 * Returns the SQLCipher key from the registered ConfigService, resolved again on every read, and
 * falls back to a fixed built-in string when the configured key is null or empty.
 */
using GalaSoft.MvvmLight.Ioc;

namespace RALLAREX.OBRORO.Core.Services.DB
{
    public static class SQLCipherKey
    {
        public static string KEY
        {
            get
            {
                var sqlCipherKey = SimpleIoc.Default.GetInstance<Core.Services.ConfigService>().SQLCipherKey;

                if (!string.IsNullOrEmpty(sqlCipherKey))
                {
                    return sqlCipherKey;
                }

                return "YOUR_SQLCIPHER_KEY";
            }
        }
    }
}
