using System.Security.Cryptography;
using System.Text;

namespace VALRITO.Libraries.Common.ProductSecurity
{
    /// <summary>
    /// Checks the signature on a product key with the maker's RSA public key. That key is not part
    /// of this repository, so nothing is verified: every signature is refused and no key data is
    /// read.
    /// </summary>
    public class ProgramRSA
    {
        /// <summary>
        /// The maker's public key as RSA key XML. Not in this repository.
        /// </summary>
        private static readonly string PublicKeyXml = null;

        /// <summary>
        /// True when the signature is the maker's SHA-256 RSA signature of the data. Always false
        /// without the maker's public key.
        /// </summary>
        public bool VerifyHash(byte[] data, byte[] signature)
        {
            if (string.IsNullOrEmpty(PublicKeyXml) || data == null || signature == null)
            {
                return false;
            }

            using (var rsa = RSA.Create())
            {
                rsa.FromXmlString(PublicKeyXml);
                return rsa.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
        }

        /// <summary>
        /// The key text carried by verified data. Throws without the maker's public key.
        /// </summary>
        public string DecryptData(byte[] data)
        {
            if (string.IsNullOrEmpty(PublicKeyXml))
            {
                throw new CryptographicException("The maker's public key is not present; product key data cannot be read.");
            }

            return Encoding.UTF8.GetString(data);
        }
    }
}
