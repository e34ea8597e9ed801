/*
 * Encrypts and decrypts strings with Rijndael, using 128-bit key and block sizes, CBC mode and
 * PKCS7 padding. All three methods build the key from Encryptionkey in the same way. Both encrypt
 * methods return Base64 text. DecryptDataRijndael reverses either encrypt method but does not
 * remove the StaticKey prefix that EncryptDataRijndael adds.
 */
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;

namespace TVCompetition.Helper
{
    public static class SecurityEncryption
    {
        public static string Encryptionkey = "ENCRYPTION_KEY_PLACEHOLDER";
        public static string StaticKey = "STATIC_KEY_PLACEHOLDER";

        public static string EncryptDataRijndael(string textData)
        {
            // The prefix and the dot are encrypted along with the text. Decrypting gives back
            // StaticKey, a dot and then the text, so callers must split off the prefix themselves.
            string dataWithStatic = StaticKey + "." + textData;

            byte[] result;
            RijndaelManaged rijndaelManaged = new RijndaelManaged();
            rijndaelManaged.Mode = System.Security.Cryptography.CipherMode.CBC;
            rijndaelManaged.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            rijndaelManaged.KeySize = 128;
            rijndaelManaged.BlockSize = 128;

            byte[] keyBytes = Encoding.UTF8.GetBytes(Encryptionkey);

            // The key is always 16 bytes. A 20-byte UTF-8 key string is cut to its first 16 bytes.
            // A 10-byte string fills bytes 0 to 9, and bytes 10 to 15 stay zero.
            byte[] key = new byte[16];
            int valueToCopy = keyBytes.Length;
            if (valueToCopy > key.Length)
            {
                valueToCopy = key.Length;
            }
            Array.Copy(keyBytes, key, valueToCopy);
            rijndaelManaged.Key = key;
            rijndaelManaged.IV = key;



            ICryptoTransform encryptor = rijndaelManaged.CreateEncryptor();
            Byte[] tmpByte = Encoding.UTF8.GetBytes(dataWithStatic);
            // PKCS7 pads the input up to the next multiple of 16 bytes, adding a full block when
            // it is already aligned. So 20 input bytes give 32 bytes of ciphertext, which become
            // 44 Base64 characters.
            result = encryptor.TransformFinalBlock(tmpByte, 0, tmpByte.Length);

            string Base64Str = Convert.ToBase64String(result);

            return Base64Str;
        }
        public static string EncryptDataRijndaelNoStaticKey(string textData)
        {
            byte[] result;
            RijndaelManaged rijndaelManaged = new RijndaelManaged();
            rijndaelManaged.Mode = System.Security.Cryptography.CipherMode.CBC;
            rijndaelManaged.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            rijndaelManaged.KeySize = 128;
            rijndaelManaged.BlockSize = 128;

            byte[] keyBytes = Encoding.UTF8.GetBytes(Encryptionkey);

            byte[] key = new byte[16];
            int valueToCopy = keyBytes.Length;
            if (valueToCopy > key.Length)
            {
                valueToCopy = key.Length;
            }
            Array.Copy(keyBytes, key, valueToCopy);
            rijndaelManaged.Key = key;
            rijndaelManaged.IV = key;



            ICryptoTransform encryptor = rijndaelManaged.CreateEncryptor();
            // Encrypts the text exactly as given, with no prefix, so its decrypted result is the
            // original string.
            Byte[] tmpByte = Encoding.UTF8.GetBytes(textData);
            result = encryptor.TransformFinalBlock(tmpByte, 0, tmpByte.Length);

            string Base64Str = Convert.ToBase64String(result);

            return Base64Str;
        }

        public static string DecryptDataRijndael(string EncryptedText)
        {

            RijndaelManaged rijndaelManaged = new RijndaelManaged
            {
                Mode = System.Security.Cryptography.CipherMode.CBC,
                Padding = System.Security.Cryptography.PaddingMode.PKCS7,
                KeySize = 128,
                BlockSize = 128
            };
            // Throws FormatException when the input is not valid Base64.
            byte[] DataToDecrypt = System.Convert.FromBase64String(EncryptedText);
            byte[] keyBytes = Encoding.UTF8.GetBytes(Encryptionkey);
            byte[] key = new byte[16];
            int valueToCopy = keyBytes.Length;
            if (valueToCopy > key.Length)
            {
                valueToCopy = key.Length;
            }
            Array.Copy(keyBytes, key, valueToCopy);
            rijndaelManaged.Key = key;
            rijndaelManaged.IV = key;

            ICryptoTransform Decryptor = rijndaelManaged.CreateDecryptor();

            // Throws CryptographicException when the padding does not check out, for example when
            // the text was encrypted with a different key.
            byte[] result = Decryptor.TransformFinalBlock(DataToDecrypt, 0, DataToDecrypt.Length);
            return System.Text.Encoding.UTF8.GetString(result);
        }
    }
}
