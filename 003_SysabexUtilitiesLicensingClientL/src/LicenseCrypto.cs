/*
 * Holds static helpers for license handling: symmetric encryption of text under a key string, RSA
 * signature checks over text, and the decryption and salt-building steps the encryption path
 * shares. Failures inside EncryptText and VerifySignature are rethrown as ClientLicensingException
 * with a numeric code and the original exception kept as the inner exception.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Collections.ObjectModel;

namespace Sysabex.Utilities.Licensing.ClientLicensing
{
    internal sealed partial class LicenseCrypto
    {
        // constants
        private const int MaxKeyLength = 0x800;

        private LicenseCrypto()
        {
        }

        // methods
        internal static string EncryptText(string message, string symKey)
        {
            byte[] encryptedMessage = null;
            try
            {
                byte[] bytes = Encoding.Unicode.GetBytes(message);
                // The IV is the first 16 bytes PBKDF2 yields from symKey with an 18-byte salt of
                // seed 7; any decrypting counterpart must derive it the same way.
                var rfc = new Rfc2898DeriveBytes(symKey, GetSalt(0x12, 7));
                encryptedMessage = EncryptInternal(bytes, symKey, rfc.GetBytes(0x10));
            }
            catch (Exception exception)
            {
                throw new ClientLicensingException(15001, string.Empty, exception);
            }
            return Convert.ToBase64String(encryptedMessage);
        }

        internal static bool VerifySignature(string encryptedMessage, string signatureMessage, string publicKey)
        {
            try
            {
                RSACryptoServiceProvider provider = null;
                provider = new RSACryptoServiceProvider(0x800);
                // The Base64-decoded encryptedMessage is the signature, and the UTF-16 bytes of
                // signatureMessage are the data it is verified against.
                byte[] signature = Convert.FromBase64String(encryptedMessage);
                byte[] buffer2 = Encoding.Unicode.GetBytes(signatureMessage);
                provider.FromXmlString(publicKey);
                new MD5CryptoServiceProvider();
                // A signature mismatch returns false. Only exceptions, such as bad Base64 or
                // malformed key XML, become error 15014.
                return provider.VerifyData(buffer2, "MD5", signature);
            }
            catch (Exception exception)
            {
                throw new ClientLicensingException(15014, string.Empty, exception);
            }
        }

        private static string ByteToKeyStringPart(byte nr, Collection<string> numbers1d, Collection<string> numbers10d, Collection<string> numbers100d)
        {
            string str = string.Empty;
            int num = nr;
            // Values below 10 map straight to numbers1d. Values below 100 map to a tens part
            // followed by a units part.
            if (num < 10)
            {
                str = numbers1d[num];
                return str;
            }
            if (num < 100)
            {
                int num2 = num / 10;
                int index = num % 10;
                str = string.Format("{0}{1}", numbers10d[num2], numbers1d[index]);
                return str;
            }
            // For 100 and up, the hundreds index steps every 50. For example, 237 gives (237 / 50)
            // − 2 = 2, then its last two digits give tens 3 and units 7, so the result is
            // numbers100d[2] + numbers10d[3] + numbers1d[7].
            int num4 = (num / 50) - 2;
            int num5 = (num % 100) / 10;
            int num6 = (num % 100) % 10;
            return string.Format("{0}{1}{2}", numbers100d[num4], numbers10d[num5], numbers1d[num6]);
        }

        private static byte[] DecryptInternal(byte[] content, string pass, byte[] IV)
        {
            var stream = new MemoryStream();
            {
                Rijndael rijndael = Rijndael.Create();
                rijndael.IV = IV;
                Rfc2898DeriveBytes bytes = new Rfc2898DeriveBytes(pass, GetSalt(0x10, 8));
                rijndael.Key = bytes.GetBytes(0x20);
                var stream2 = new CryptoStream(stream, rijndael.CreateDecryptor(), CryptoStreamMode.Write);
                stream2.Write(content, 0, content.Length);
                // Close flushes and removes the padding of the final block, so it must run before
                // ToArray reads the plaintext.
                stream2.Close();
                return stream.ToArray();
            }
        }

        private static byte[] GetSalt(int length, int seed)
        {
            byte[] buffer;
            if (length >= 1)
            {
                buffer = new byte[length];
            }
            else
            {
                buffer = new byte[1];
            }
            if (seed <= 0)
            {
                seed = 1;
            }
            for (int i = 0; i < buffer.Length; i++)
            {
                int num2 = ((100 * seed) * i) / 13;
                buffer[i] = (byte)num2;
            }
            return buffer;
        }
    }
}
