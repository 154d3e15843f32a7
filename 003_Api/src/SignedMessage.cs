/*
 * Pairs a message with the UTC Unix time it was created and signs the message text followed by
 * that timestamp's decimal form with HMAC-SHA256 under a shared key, Base64 encoded. Verification
 * recomputes the signature with a server's key and also requires the timestamp to lie within
 * maxAge seconds of now, in either direction.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Api
{
   public class SignedMessage
   {
      public string Message;

      public uint Timestamp;

      public string Signature;

      public SignedMessage(string message)
      {
         Message = message;
         Timestamp = GetTimestamp();
      }

      public string Sign(string key)
      {
         Signature = ComputeHmacSha256(Message + Timestamp.ToString(), key);

         return Signature;
      }

      public string Sign(Server server)
      {
         return Sign(server.Key);
      }

      public bool IsSignatureValid(Server server, uint maxAge = 300)
      {
         bool signatureIsValid = Signature == ComputeHmacSha256(Message + Timestamp.ToString(), server.Key);
         bool isUpToDate = !IsToolOldOrTooYoung(Timestamp, maxAge);

         return signatureIsValid && isUpToDate;
      }

      public static bool IsToolOldOrTooYoung(uint timestamp, uint maxAge = 300)
      {
         var now = GetTimestamp();
         // Max minus Min gives the absolute difference without unsigned wraparound; with now 1000
         // and maxAge 300, timestamps 701 to 1299 pass and 700 fails.
         return Math.Max(now, timestamp) - Math.Min(now, timestamp) >= maxAge;
      }

      public static uint GetTimestamp(DateTime? datetime = null)
      {
         DateTime date = DateTime.UtcNow;
         if(datetime != null)
         {
            // A passed DateTime is used as is, with no conversion to UTC.
            date = (DateTime)datetime;
         }

         return (uint)(date - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
      }

      public static string ComputeHmacSha256(string message, string key)
      {
         byte[] bMessage = Encoding.UTF8.GetBytes(message);
         using (HMACSHA256 encryptor = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
            return Convert.ToBase64String(encryptor.ComputeHash(bMessage));
      }
   }
}
