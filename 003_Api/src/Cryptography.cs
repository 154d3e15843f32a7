/*
 * Hashes a string with SHA-256 over its UTF-8 bytes and returns the digest as uppercase
 * hexadecimal text.
 */
using log4net;
using System;
using System.Security.Cryptography;
using System.Text;

namespace Api
{
    internal static class Cryptography
    {
        private static readonly ILog log = LogManager.GetLogger("Cryptography");

        /// <summary>
        /// SHA256 Hash value returned as hex String.
        /// </summary>
        /// <param name="pinCode"></param>
        /// <returns></returns>
        public static string GetHash(string pinCode)
        {
            // Null or empty input is returned unchanged rather than hashed.
            if (string.IsNullOrEmpty(pinCode))
            {
                return pinCode;
            }

            string hash = "";

            try
            {
                var data = Encoding.UTF8.GetBytes(pinCode);
                using (SHA256CryptoServiceProvider sha = new SHA256CryptoServiceProvider())
                {
                    foreach (var item in sha.ComputeHash(data))
                    {
                        // "X2" writes two uppercase hex digits per byte, so byte 10 becomes "0A"
                        // and the 32-byte digest becomes 64 characters.
                        hash += string.Format("{0:X2}", item);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error($"An error occured while hashing PIN code");
                log.Error(ex);
            }
            // If an exception was logged, this returns the hex built so far, which is "" when
            // hashing failed before the loop.
            return hash;
        }
    }
}
