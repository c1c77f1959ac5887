/*
 * Provides a fixed-password string cipher and an MD5 text hash. Encrypt and Decrypt build the same
 * password through CreatePass and pass it to the nested Coding class. Coding derives both the IV
 * and the key from that password with PBKDF2 and runs Rijndael over the UTF-16 bytes of the text.
 * Ciphertext goes out and comes in as Base64.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace Sysabex.Utilities.Licensing.ClientLicensing.AdditionalTerms
{
    internal class StringCipher
    {
        // methods
        private StringCipher()
        {
        }
        public static string Encrypt(string value)
        {
            return Coding.Encrypt(value, Coding.CreatePass(22, 0x40));
        }

        public static string Decrypt(string value)
        {
            return Coding.Decrypt(value, Coding.CreatePass(22, 0x40));
        }
        public static string Hash(string value)
        {
            MD5 md = new MD5CryptoServiceProvider();
            byte[] bytes = Encoding.Default.GetBytes(value);
            byte[] buffer2 = md.ComputeHash(bytes);
            // BitConverter.ToString writes the 16 hash bytes as uppercase hex pairs joined by
            // hyphens, so the result is always 47 characters long.
            return BitConverter.ToString(buffer2);
        }

        // classes
        private sealed class Coding
        {
            // methods
            public static string CreatePass(int length, int seed)
            {
                char[] chArray;
                // A length below 1 becomes 1 and a seed below 1 becomes 1, so the password is
                // never empty and never built from a zero or negative seed.
                if (length >= 1)
                {
                    chArray = new char[length];
                }
                else
                {
                    chArray = new char[1];
                }
                if (seed <= 0)
                {
                    seed = 1;
                }
                for (int i = 0; i < chArray.Length; i++)
                {
                    // Each character is 30 plus the remainder of (0xdb × seed × i) / 3 modulo 256,
                    // so its code lies between 30 and 285.
                    chArray[i] = Convert.ToChar(30 + (((0xdb * seed) * i) / 3) % 0x100);
                }
                var stringBuilder = new StringBuilder();
                return stringBuilder.Append(chArray).ToString();
            }

            private static byte[] CreateSalt(int length, int seed)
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
                    // The byte cast keeps only the low eight bits of the quotient, so large
                    // products wrap instead of overflowing.
                    int num2 = ((100 * seed) * i) / 13;
                    buffer[i] = (byte)num2;
                }
                return buffer;
            }

            private static byte[] DecryptInternal(byte[] content, string pass, byte[] IV)
            {
                var stream = new MemoryStream();
                {
                    Rijndael rijndael = Rijndael.Create();
                    rijndael.IV = IV;
                    // The key is the first 32 bytes PBKDF2 yields from the password with a 16-byte
                    // salt of seed 5. EncryptInternal uses the same salt, and the two must stay
                    // identical or decryption gets a different key.
                    Rfc2898DeriveBytes bytes = new Rfc2898DeriveBytes(pass, CreateSalt(0x10, 5));
                    rijndael.Key = bytes.GetBytes(0x20);
                    var stream2 = new CryptoStream(stream, rijndael.CreateDecryptor(), CryptoStreamMode.Write);
                    stream2.Write(content, 0, content.Length);
                    // Closing the CryptoStream flushes the final padded block into the memory
                    // stream, so it must happen before ToArray or the last block would be missing.
                    stream2.Close();
                    return stream.ToArray();
                }
            }

            private static byte[] EncryptInternal(byte[] content, string pass, byte[] IV)
            {
                var stream = new MemoryStream();
                {
                    Rijndael rijndael = Rijndael.Create();
                    rijndael.IV = IV;
                    Rfc2898DeriveBytes bytes = new Rfc2898DeriveBytes(pass, CreateSalt(0x10, 5));
                    rijndael.Key = bytes.GetBytes(0x20);
                    var stream2 = new CryptoStream(stream, rijndael.CreateEncryptor(), CryptoStreamMode.Write);
                    stream2.Write(content, 0, content.Length);
                    stream2.Close();
                    return stream.ToArray();
                }
            }

            public static string Encrypt(string text, string pass)
            {
                byte[] buffer2 = null;
                byte[] bytes = Encoding.Unicode.GetBytes(text);
                // The IV is the first 16 bytes PBKDF2 yields from the password with an 18-byte
                // salt of seed 11. Decrypt repeats this derivation instead of reading an IV from
                // the ciphertext.
                Rfc2898DeriveBytes bytes2 = new Rfc2898DeriveBytes(pass, CreateSalt(0x12, 11));
                buffer2 = EncryptInternal(bytes, pass, bytes2.GetBytes(0x10));
                return Convert.ToBase64String(buffer2);
            }
            public static string Decrypt(string encryptedText, string pass)
            {
                byte[] buffer2 = null;
                // Input that is not valid Base64 throws FormatException here, before any
                // decryption starts.
                byte[] buffer3 = Convert.FromBase64String(encryptedText);
                Rfc2898DeriveBytes bytes2 = new Rfc2898DeriveBytes(pass, CreateSalt(0x12, 11));
                buffer2 = DecryptInternal(buffer3, pass, bytes2.GetBytes(0x10));
                return Encoding.Unicode.GetString(buffer2);
            }
        }
    }
}
