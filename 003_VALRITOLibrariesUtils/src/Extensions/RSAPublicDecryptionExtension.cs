using System;
using System.Numerics;
using System.Security.Cryptography;

namespace VALRITO.Libraries.Utils.Extensions
{
    /// <summary>
    /// Applies the public exponent with ModPow, the raw RSA operation with no padding scheme.
    /// </summary>
    public static class RSAPublicDecryptionExtension
    {
        /// <summary>
        /// Perform a high speed RSA public key decryption.
        /// </summary>
        /// <param name="rsa">The RSACryptoServiceProvider</param>
        /// <param name="cipherData">The encrypted data to decrypt</param>
        /// <returns>The decrypted data</returns>
        public static byte[] PublicDecryption(this RSACryptoServiceProvider rsa, byte[] cipherData)
        {
            if (cipherData == null) throw new ArgumentNullException("cipherData");
            // BigInteger reads bytes as little-endian two's complement, so cipherData is taken in
            // that order.
            byte[] unsignedCipher = new byte[cipherData.Length + 1];
            Array.Copy(cipherData, unsignedCipher, cipherData.Length);
            BigInteger cipher = new BigInteger(unsignedCipher);

            // get public key parameters
            RSAParameters par = rsa.ExportParameters(false);
            // RSAParameters are big-endian, and GetBig converts them.
            BigInteger exp = GetBig(par.Exponent);
            BigInteger n = GetBig(par.Modulus);

            // decrypt the message
            BigInteger plain = BigInteger.ModPow(cipher, exp, n);
            
            // add padding 0x00 byte at the MSB (sign byte)
            byte[] dataF = plain.ToByteArray();

            // Drops the last, most significant, byte. Then RemovePadding drops four more, and the
            // rest is reversed to big-endian. For example, 129 bytes → 128 → 124.
            byte[] result = new byte[dataF.Length-1];
            Array.Copy(dataF, result, result.Length);
            // filter out the zero padding bytes
            result = RemovePadding(result);

            Array.Reverse(result);

            return result;
        }

        static BigInteger GetBig(byte[] data)
        {
            // Cloned so the caller's parameter arrays are not reversed in place.
            byte[] reversd = (byte[])data.Clone();
            Array.Reverse(reversd);
            // add padding zero byte at MSB to make the nubmer positive
            byte[] unsigned=new byte[reversd.Length+1];
            // The extra zero at the end keeps the value non-negative. For example, 0x80 reads as
            // 128, not -128.
            Array.Copy(reversd, unsigned, reversd.Length);
            return new BigInteger(unsigned);
        }

        static byte[] RemovePadding(byte[] data)
        {
            // Keeps all but the last four bytes. It throws when data has fewer than four.
            byte[] result = new byte[data.Length - 4];
            Array.Copy(data, result, result.Length);
            return result;
        }
    }
}
