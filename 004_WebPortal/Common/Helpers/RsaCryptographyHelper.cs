using System.Security.Cryptography;
using System.Text;

namespace WebPortal.Common.Helpers
{
    /// <summary>A target server's public RSA key, modulus and exponent in hexadecimal.</summary>
    public class RsaParameters
    {
        public string Modulus { get; set; }
        public string Exponent { get; set; }
    }

    public static class RsaCryptographyHelper
    {
        /// <summary>The UTF-8 text encrypted with the key (PKCS#1 v1.5), in hexadecimal.</summary>
        public static string Encrypt(RsaParameters key, string plain)
        {
            using var rsa = RSA.Create();
            rsa.ImportParameters(new RSAParameters { Modulus = Convert.FromHexString(key.Modulus), Exponent = Convert.FromHexString(key.Exponent) });
            return Convert.ToHexString(rsa.Encrypt(Encoding.UTF8.GetBytes(plain ?? string.Empty), RSAEncryptionPadding.Pkcs1)).ToLowerInvariant();
        }
    }
}
