/*
 * Encrypts text with a 256-bit AES key derived from a password through the Windows CryptoAPI,
 * producing a "0x"-prefixed uppercase hex string, and decrypts such strings back. Encrypt and
 * Decrypt follow the same sequence. Each acquires a verify-only provider, MD5-hashes the
 * password's Windows-1252 bytes and derives the AES key from that hash. It then makes one final
 * encrypt or decrypt call and frees the key, hash and provider in finally. The plaintext travels
 * as UTF-16 bytes, so Decrypt reads back what Encrypt produced under the same password. GetHash
 * stands apart: it returns the SHA-256 hex digest of a PIN.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace ClientGenerator.Helpers
{
    public static class AESEncryption
    {
        /// <summary>
        /// Numeric CryptoAPI identifiers for the provider type, the verify-context and exportable
        /// flags, and the MD5 and AES-256 algorithms, passed unchanged to the native calls below.
        /// </summary>
        private const uint PROV_RSA_AES = 24;
        private const uint CRYPT_VERIFYCONTEXT = 0xF0000000;
        private const uint CALG_MD5 = 0x8003;
        private const uint CALG_AES_256 = 0x6610;
        private const uint CRYPT_EXPORTABLE = 1;

        /// <summary>
        /// P/Invoke declarations for advapi32: each returns false on failure and records the Win32
        /// error, which the callers read with Marshal.GetLastWin32Error for their exception
        /// messages.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CryptAcquireContext(out IntPtr hProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CryptReleaseContext(IntPtr hProv, uint dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CryptCreateHash(IntPtr hProv, uint algId, IntPtr hKey, uint dwFlags, out IntPtr hHash);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CryptHashData(IntPtr hHash, byte[] pbData, uint dataLen, uint flags);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CryptDeriveKey(IntPtr hProv, uint algId, IntPtr hBaseData, uint dwFlags, ref IntPtr hKey);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CryptDecrypt(IntPtr hKey, IntPtr hHash, bool final, uint dwFlags, byte[] pbData, ref uint pdwDataLen);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CryptDestroyKey(IntPtr hKey);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CryptDestroyHash(IntPtr hHash);

        /// <summary>
        /// Hex parsing on the first line runs outside the try, so malformed or odd-length hex
        /// throws to the caller. Any CryptoAPI failure inside the try is shown in a message box and
        /// yields an empty string instead of an exception.
        /// </summary>
        public static string Decrypt(string input, string password)
        {
            byte[] inputBytes = HexToBytes(ExtractHex(input));

            // Handles start at zero so the finally block frees only what was actually obtained
            // before a failure.
            IntPtr hProv = IntPtr.Zero;
            IntPtr hHash = IntPtr.Zero;
            IntPtr hKey = IntPtr.Zero;

            try
            {
                // 1. Acquérir le provider
                if (!CryptAcquireContext(out hProv, null, null, PROV_RSA_AES, CRYPT_VERIFYCONTEXT))
                    throw new Exception("CryptAcquireContext failed: " + Marshal.GetLastWin32Error());

                // 2. Création du hash MD5
                if (!CryptCreateHash(hProv, CALG_MD5, IntPtr.Zero, 0, out hHash))
                    throw new Exception("CryptCreateHash failed: " + Marshal.GetLastWin32Error());

                // 3. Hash ANSI (Default)
                byte[] pwdBytes = Encoding.GetEncoding(1252).GetBytes(password);

                // Encrypt hashes the password with the same code page, so both sides derive the
                // same key from the same password.
                if (!CryptHashData(hHash, pwdBytes, (uint)pwdBytes.Length, 0))
                    throw new Exception("CryptHashData failed: " + Marshal.GetLastWin32Error());

                // 4. Dérivation de la clé AES (même style que Encrypt : CryptDeriveKey(hProv, CALG_AES_256, hHash, CRYPT_EXPORTABLE, hKey))
                if (!CryptDeriveKey(hProv, CALG_AES_256, hHash, CRYPT_EXPORTABLE, ref hKey))
                    throw new Exception("CryptDeriveKey failed: " + Marshal.GetLastWin32Error());

                // 5. Decrypt : copier dans une variable locale (le buffer est modifié)
                byte[] tempBuffer = (byte[])inputBytes.Clone();
                // tempLen goes in as the ciphertext length and comes back as the plaintext length
                // once padding is removed, so only that many bytes are decoded as UTF-16.
                uint tempLen = (uint)tempBuffer.Length;

                // final=true treats the buffer as the last block, so padding is checked and
                // stripped in this single call; a wrong password typically fails here.
                if (!CryptDecrypt(hKey, IntPtr.Zero, true, 0, tempBuffer, ref tempLen))
                    throw new Exception("CryptDecrypt failed: " + Marshal.GetLastWin32Error());

                // 6. UTF16
                string str = Encoding.Unicode.GetString(tempBuffer, 0, (int)tempLen);

                // 7. Nettoyage des \0 fin comme VB Left()
                return str.TrimEnd('\0');
            }
            catch (Exception ex)
            {
                // The translated message gets the exception text in place of %ERROR%; after the
                // box closes the caller receives an empty string.
                MessageBox.Show(Lang.Translate("V19", "DecryptionError").Replace("%ERROR%", ex.Message), Lang.Translate("setup", "m1"),MessageBoxButtons.OK,MessageBoxIcon.Hand);
                return string.Empty;
            }
            finally
            {
                // Release in reverse order of creation: key, then hash, then provider.
                if (hKey != IntPtr.Zero) CryptDestroyKey(hKey);
                if (hHash != IntPtr.Zero) CryptDestroyHash(hHash);
                if (hProv != IntPtr.Zero) CryptReleaseContext(hProv, 0);
            }
        }

        // Retire le header "[version2]\n" puis retire le préfixe "0x" s'il est présent.
        private static string ExtractHex(string input)
        {
            string s = input;

            // Everything through the first newline is dropped and the rest trimmed, e.g.
            // "[version2]\r\n0xAB12" becomes "0xAB12". Input without a newline is used as is,
            // untrimmed.
            int nl = input.IndexOf('\n');
            if (nl >= 0)
                s = input.Substring(nl + 1).Trim();

            // The prefix test ignores case, so "0X" is stripped too.
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                s = s.Substring(2);

            return s;
        }

        private static byte[] HexToBytes(string hex)
        {
            // Each byte needs two hex digits, so an odd length cannot be converted.
            if (hex.Length % 2 != 0)
                throw new ArgumentException("Hex string invalide (longueur impaire)");

            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                // Pairs are read left to right, e.g. "AB12" gives {0xAB, 0x12}; a non-hex
                // character makes Convert.ToByte throw.
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// There is no catch here, so a CryptoAPI failure propagates as an exception after the
        /// handles are freed.
        /// </summary>
        public static string Encrypt(string input, string password)
        {
            byte[] inputBytes = Encoding.Unicode.GetBytes(input);
            IntPtr hProv = IntPtr.Zero;
            IntPtr hHash = IntPtr.Zero;
            IntPtr hKey = IntPtr.Zero;

            try
            {
                // 1. Acquérir le provider
                if (!CryptAcquireContext(out hProv, null, null, PROV_RSA_AES, CRYPT_VERIFYCONTEXT))
                    throw new Exception("CryptAcquireContext failed: " + Marshal.GetLastWin32Error());

                // 2. Création du hash MD5
                if (!CryptCreateHash(hProv, CALG_MD5, IntPtr.Zero, 0, out hHash))
                    throw new Exception("CryptCreateHash failed: " + Marshal.GetLastWin32Error());

                // 3. Hash de la clé
                byte[] pwdBytes = Encoding.GetEncoding(1252).GetBytes(password);
                if (!CryptHashData(hHash, pwdBytes, (uint)pwdBytes.Length, 0))
                    throw new Exception("CryptHashData failed: " + Marshal.GetLastWin32Error());

                // 4. Dérivation de la clé AES (flags = 1 = CRYPT_EXPORTABLE)
                if (!CryptDeriveKey(hProv, CALG_AES_256, hHash, CRYPT_EXPORTABLE, ref hKey))
                    throw new Exception("CryptDeriveKey failed: " + Marshal.GetLastWin32Error());

                // 5. Préparation du buffer
                uint dataLen = (uint)inputBytes.Length;
                // Rounds up to the next multiple of 16 and always adds room for one padding block.
                // For example, 10 characters give 20 bytes and a 32-byte buffer, and 32 bytes give
                // 48.
                uint bufLen = (uint)(((inputBytes.Length / 16) + 1) * 16);
                byte[] buffer = new byte[bufLen];
                Buffer.BlockCopy(inputBytes, 0, buffer, 0, inputBytes.Length);

                // dataLen goes in as the plaintext length and returns as the ciphertext length;
                // bufLen tells CryptEncrypt how much room the buffer has for padding.
                if (!CryptEncrypt(hKey, IntPtr.Zero, true, 0, buffer, ref dataLen, bufLen))
                    throw new Exception("CryptEncrypt failed: " + Marshal.GetLastWin32Error());

                // 6. Format Hex compatible avec le format original
                StringBuilder hex = new StringBuilder((int)dataLen * 2 + 2);
                // The "0x" prefix is what ExtractHex strips on the way back. Each byte becomes two
                // uppercase digits.
                hex.Append("0x");
                for (int i = 0; i < (int)dataLen; i++)
                    hex.Append(buffer[i].ToString("X2"));

                return hex.ToString();
            }
            finally
            {
                if (hKey != IntPtr.Zero) CryptDestroyKey(hKey);
                if (hHash != IntPtr.Zero) CryptDestroyHash(hHash);
                if (hProv != IntPtr.Zero) CryptReleaseContext(hProv, 0);
            }
        }

        /// <summary>
        /// dwBufLen is the buffer capacity, which must cover the padded ciphertext.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CryptEncrypt(
            IntPtr hKey,
            IntPtr hHash,
            bool final,
            uint dwFlags,
            byte[] pbData,
            ref uint pdwDataLen,
            uint dwBufLen);

        /// <summary>
        /// A null or empty PIN is returned unchanged; otherwise the result is 64 uppercase hex
        /// characters of the SHA-256 of its UTF-8 bytes. If hashing throws, the exception is
        /// swallowed and an empty string comes back.
        /// </summary>
        public static string GetHash(string pinCode)
        {
            if (String.IsNullOrEmpty(pinCode))
                return pinCode;
            string hash = "";
            try
            {
                var data = Encoding.UTF8.GetBytes(pinCode);

                using (SHA256CryptoServiceProvider sha256 = new SHA256CryptoServiceProvider())
                {
                    byte[] hashData = sha256.ComputeHash(data);
                    foreach (byte hashByte in hashData)
                    {
                        hash += string.Format("{0:X2}", hashByte);
                    }
                }
            }
            catch
            {
            }
            return hash;
        }
    }
}
