/*
 * Encrypts and decrypts with Rijndael in its default settings, using one static key and IV pair
 * shared by every call, so a round trip needs that same pair on both sides. Text methods turn
 * strings into UTF-16 bytes, pass them through Encrypt and return the cipher as raw chars, Base64
 * or bytes. EncryptText pairs with DecryptText, EncryptTextToBase64 with DecryptTextFromBase64,
 * and EncryptTextToBytes with DecryptBytesToText.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace Zalbemex.Common
{    
    internal class EncryptionServices
    {
        /// <summary>
        /// Shared by Encrypt and Decrypt; 32 bytes selects a 256-bit key and 16 bytes matches the
        /// 128-bit block size.
        /// </summary>
        static private byte[] Key = new byte[32];
        static private byte[] IV = new byte[16];

        internal static byte[] Encrypt(byte[] data)
        {
            RijndaelManaged crypto = new RijndaelManaged();
            ICryptoTransform cipher = crypto.CreateEncryptor(Key, IV);
            return cipher.TransformFinalBlock(data, 0, data.Length);
        }

        internal static string EncryptText(string data)
        {
            byte[] rawData = System.Text.Encoding.Unicode.GetBytes(data);
            byte[] cipher = Encrypt(rawData);

            // Each byte pair becomes one char as it is, so pairs that are no valid UTF-16 text
            // are kept too.
            char[] text = new char[cipher.Length / 2];
            // Rijndael pads to 16-byte blocks, so the cipher length is always even: 5 chars give
            // 10 bytes, padded to 16 bytes, which become 8 chars.
            Buffer.BlockCopy(cipher, 0, text, 0, cipher.Length);
            return new string(text);
        }

        internal static string EncryptTextToBase64(string data)
        {
            byte[] rawData = System.Text.Encoding.Unicode.GetBytes(data);
            byte[] cipher = Encrypt(rawData);

            return  Convert.ToBase64String(cipher);
        }

        internal static byte[] EncryptTextToBytes(string data)
        {
            byte[] rawData = System.Text.Encoding.Unicode.GetBytes(data);
            return Encrypt(rawData);           
        }

        internal static byte[] Decrypt(byte[] data)
        {
            RijndaelManaged crypto = new RijndaelManaged();
            ICryptoTransform cipher = crypto.CreateDecryptor(Key, IV);

            return cipher.TransformFinalBlock(data, 0, data.Length);

        }

        internal static string DecryptBytesToText(byte[] data)
        {
            byte[] raw =  Decrypt(data);
            return System.Text.Encoding.Unicode.GetString(raw);
        }

        internal static string DecryptText(string data)
        {
            // Reverses EncryptText: each char gives back its two bytes, so 8 chars yield 16 cipher
            // bytes.
            byte[] cipher = new byte[data.Length * 2];
            Buffer.BlockCopy(data.ToCharArray(), 0, cipher, 0, cipher.Length);
            byte[] rawData = Decrypt( cipher );

            return System.Text.Encoding.Unicode.GetString(rawData );
        }

        internal static string DecryptTextFromBase64(string data)
        {
            byte[] rawData = Decrypt(Convert.FromBase64String(data));
            return System.Text.Encoding.Unicode.GetString(rawData);
        }
    }
}
