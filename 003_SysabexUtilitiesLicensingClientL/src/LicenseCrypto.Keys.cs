/*
 * Turns licence text into and out of Base64 ciphertext with Rijndael, deriving both the key and
 * the IV from one password through Rfc2898DeriveBytes with separate salts from GetSalt.
 * DecryptText derives the IV and hands the bytes to DecryptInternal. EncryptInternal derives the
 * key itself, so a caller supplies only the password and the IV. The remaining members throw a
 * ClientLicensingException at once, with the decrypt or encrypt error code according to direction.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Sysabex.Utilities.Licensing.ClientLicensing
{
    internal sealed partial class LicenseCrypto
    {
        /// <summary>The inverse of EncryptText.</summary>
        internal static string DecryptText(string cipherText, string symKey)
        {
            try
            {
                // A 16-byte IV matches Rijndael's default 128-bit block, and the same password and
                // salt always give the same IV.
                var rfc = new Rfc2898DeriveBytes(symKey, GetSalt(0x12, 7));
                return Encoding.Unicode.GetString(DecryptInternal(Convert.FromBase64String(cipherText), symKey, rfc.GetBytes(0x10)));
            }
            catch (Exception exception)
            {
                // Any failure, from malformed Base64 to an error inside DecryptInternal, surfaces
                // as this one error code with the cause kept as the inner exception.
                throw new ClientLicensingException(ErrorCodes.LicenseInformationCanNotDecrypted, string.Empty, exception);
            }
        }

        private static byte[] EncryptInternal(byte[] content, string pass, byte[] IV)
        {
            var stream = new MemoryStream();
            Rijndael rijndael = Rijndael.Create();
            rijndael.IV = IV;
            rijndael.Key = new Rfc2898DeriveBytes(pass, GetSalt(0x10, 8)).GetBytes(0x20);
            var cryptoStream = new CryptoStream(stream, rijndael.CreateEncryptor(), CryptoStreamMode.Write);
            cryptoStream.Write(content, 0, content.Length);
            // Closing flushes the final padded block into the stream, and ToArray still works on
            // the closed MemoryStream.
            cryptoStream.Close();
            return stream.ToArray();
        }

        // The members below would open the product's hidden constants and key material. They are
        // withheld in this build, so every call refuses: no licence store is found and no key or
        // trial verifies.
        internal static string DecryptConstant(string cipherText, string pass)
        {
            throw new ClientLicensingException(ErrorCodes.LicenseInformationCanNotDecrypted);
        }

        internal static string DecryptKey(string cipherText, string pass)
        {
            throw new ClientLicensingException(ErrorCodes.LicenseInformationCanNotDecrypted);
        }

        internal static string DecryptChallenge(string cipherText, string pass)
        {
            throw new ClientLicensingException(ErrorCodes.LicenseInformationCanNotDecrypted);
        }

        internal static string EncryptKey(string plainText, string keyMaterial)
        {
            throw new ClientLicensingException(ErrorCodes.LicenseInformationCanNotEncryted);
        }

        internal static string EncryptTrialValue(string value, string secret)
        {
            throw new ClientLicensingException(ErrorCodes.LicenseInformationCanNotEncryted);
        }
    }
}
