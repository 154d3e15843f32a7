/*
 * Encrypts and decrypts strings with AES for the web socket messages, deriving the key from a
 * secret plus a salt. CreateFixedSizeKey turns key + salt into the 32 lowercase hex characters of
 * their MD5 hash, and the UTF-8 bytes of those characters form a 32-byte, 256-bit AES key.
 * EncryptString writes the text through a CryptoStream and returns Base64; DecryptString reverses
 * it, so both sides must pass identical key and salt.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Api.WebSocket
{
   public static class EncryptionHelper
   {
      public static string CreateFixedSizeKey(string key, string salt)
      {
         using (MD5 md5 = MD5.Create())
         {
            // Compute md5 hash
            var hashedBuilder = new StringBuilder();
            var hashBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(key + salt));

            foreach (var byteValue in hashBytes)
            {
               // "x2" gives two lowercase hex digits per byte, so the 16 hash bytes always become
               // 32 characters.
               hashedBuilder.Append(byteValue.ToString("x2"));
            }

            return hashedBuilder.ToString();
         }
      }

      public static string EncryptString(string encryptKey, string salt, string plainText)
      {
         // Null or empty text returns an empty string without encrypting, and DecryptString maps
         // empty input back the same way.
         if (string.IsNullOrEmpty(plainText))
         {
            return string.Empty;
         }

         byte[] iv = new byte[16];
         byte[] encrypted;
         string internalKey = CreateFixedSizeKey(encryptKey, salt);

         using (Aes aes = Aes.Create())
         {
            aes.Key = Encoding.UTF8.GetBytes(internalKey);
            aes.IV = iv;

            ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

            using (MemoryStream memoryStream = new MemoryStream())
            {
               using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
               {
                  using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
                  {
                     streamWriter.Write(plainText);
                  }

                  // The array is read after the StreamWriter is disposed, which flushes it and
                  // makes the CryptoStream write its final padded block; reading earlier would
                  // miss that block.
                  encrypted = memoryStream.ToArray();
               }
            }
         }

         return System.Convert.ToBase64String(encrypted);
      }

      public static string DecryptString(string decryptKey, string salt, string cipherText)
      {
         if (string.IsNullOrEmpty(cipherText))
         {
            return string.Empty;
         }

         byte[] iv = new byte[16];
         byte[] buffer = System.Convert.FromBase64String(cipherText);
         string internalKey = CreateFixedSizeKey(decryptKey, salt);

         using (Aes aes = Aes.Create())
         {
            aes.Key = Encoding.UTF8.GetBytes(internalKey);
            aes.IV = iv;
            ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

            using (MemoryStream memoryStream = new MemoryStream(buffer))
            {
               using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
               {
                  using (StreamReader streamReader = new StreamReader(cryptoStream))
                  {
                     return streamReader.ReadToEnd();
                  }
               }
            }
         }
      }
   }
}
