/*
 * Checks product serial keys given as "data:signature" in Base64. The signature is verified with
 * ProgramRSA, and the data is decrypted into a plaintext key with dash-separated segments.
 * VerifyKey tests that key in a fixed order: blocked names, a SHA-512-derived name segment, the
 * product code, a 4-character check segment, the key's shape, and then either a fixed list of
 * values (full keys) or an expiry tick count (other types). TruncateName and GetCRC both fold a
 * SHA-512 digest into characters of the same alphabet, so the key's issuer must use identical
 * folding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Models.Generic.ProductSecurity;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace VALRITO.Libraries.Common.ProductSecurity
{
    public class SerialKeyVerification
    {
        /// <summary>
        /// Describes the shape of the key. The 4th character is the type letter (F, D, T or R) and
        /// the 5th is the options selector (D, 1, 2 or 3). Segment 1 is "PQ", six digits and "S";
        /// segment 2 is digits; segment 3 has 18 alphanumerics; segment 4 has four; segment 5 is
        /// "A", two alphanumerics, "3" and a digit.
        /// </summary>
        private const string regexPattern = "^I[a-zA-Z0-9]{2}[FDTR]{1}[D123]{1}[a-zA-Z]{2}-PQ[0-9]{6}S-(\\d{1,})-([a-zA-Z0-9]{18})-([a-zA-Z0-9]{4})-A[a-zA-Z0-9]{2}3[0-9]-[a-zA-Z0-9]S$";

        /// <summary>
        /// These are the only segment-2 values a full key may carry. They are compared as decimal
        /// strings.
        /// </summary>
        static readonly List<long> importantDates = new List<long> { 11411767877510000, 21632698841670000, 30687732859070000, 26728914421970000 };

        /// <summary>
        /// Encodes the name to UTF-16 bytes, converts them to UTF-8 and decodes them again. A
        /// well-formed string comes back with the same characters.
        /// </summary>
        public static string CustomerNameInUTF8(string customerName)
        {
            var utf8 = Encoding.UTF8;
            var unicode = Encoding.Unicode;

            var unicodeBytes = unicode.GetBytes(customerName);
            var utf8Bytes = Encoding.Convert(unicode, utf8, unicodeBytes);

            var utf8Chars = new char[utf8.GetCharCount(utf8Bytes, 0, utf8Bytes.Length)];
            utf8.GetChars(utf8Bytes, 0, utf8Bytes.Length, utf8Chars, 0);

            return new string(utf8Chars);
        }

        /// <summary>
        /// Any exception from VerifyKey becomes false, such as bad Base64, too few segments or a
        /// non-numeric expiry. VerifyKey itself lets these exceptions propagate.
        /// </summary>
        public static bool KeyIsValid(int productId, string customerName, string key)
        {
            try
            {
                var verification = VerifyKey(productId, customerName, key);
                if (verification.IsValid)
                    return true;
                return false;
            }
            catch
            {
                return false;
            }
        }

        public static SerialKey VerifyKey(int productId, string customerName, string key)
        {
            var A = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ"; // Max DigitCount = 52
            var A1 = "123456789"; // Max DigitCount = 9
            var A2 = A + A1;

            var rsa = new ProgramRSA();
            var keys = key.Split(':');
            var data = Convert.FromBase64String(keys.First());
            var signature = Convert.FromBase64String(keys.Last());

            // Nothing is decrypted or parsed unless the signature over the encrypted bytes checks
            // out.
            if (rsa.VerifyHash(data, signature))
            {
                key = rsa.DecryptData(data);

                var serialKey = new SerialKey(key);

                var keyArr = key.Split('-');

                var truncatedName = TruncateName(customerName, A2);

                // Certain name hashes are rejected for two products before any other check. The
                // result is an invalid Trial with ExpirationDate set to MinValue.
                if (IsTruncatedNameBlocked(truncatedName, (ProductName)productId))
                {
                    return new SerialKey(key)
                    {
                        CustomerName = customerName,
                        Type = SerialKeyType.Trial,
                        ExpirationDate = DateTime.MinValue,
                        IsValid = false,
                        Product = (ProductName)productId
                    };
                }
                
                
                // Segment 3 must equal the 18-character digest of the customer name, which ties
                // the key to that exact name.
                if (string.Compare(truncatedName, keyArr[3]) != 0)
                {
                    serialKey.IsValid = false;
                    return serialKey;
                }

                // Builds the expected product prefix. For productId 12 this gives "PQ0012", which
                // must match the first six characters of segment 1. An id of 10000 or more gives
                // seven characters and never matches.
                var strPQ = string.Format("PQ{0:D4}", productId);
                var strProductID = keyArr[1].Substring(0, 6);

                serialKey.CustomerName = customerName;

                if (string.Compare(strPQ, strProductID) != 0)
                {
                    serialKey.IsValid = false;
                    return serialKey;
                }

                try
                {
                    serialKey.Product = (ProductName)productId;
                }
                catch { }

                // Rejoins the segments with segment 4 left empty. For "a-b-c-d-CRC-f-g" this gives
                // "a-b-c-d--f-g", which is the text the check segment is computed over.
                var trimKey = string.Empty;

                for (int i = 0; i < keyArr.Length; i++)
                {
                    if (i != 4)
                    {
                        if (trimKey.Length == 0)
                            trimKey = keyArr[i];
                        else
                            trimKey = trimKey + "-" + keyArr[i];
                    }
                    else
                        trimKey = trimKey + "-";

                }

                string crc;
                string serialKeyCrc;

                crc = new StringBuilder().Append(GetCRC(trimKey,A2)).ToString();

                // Segment 4 must equal GetCRC of the rejoined text, so changing any other segment
                // invalidates the key.
                serialKeyCrc = keyArr[4];
                if (string.Compare(crc, serialKeyCrc) != 0)
                {
                    serialKey.IsValid = false;
                    return serialKey;
                }

                // Full keys are checked against the name hash plus check segment blocks. Their
                // validity then comes only from the fixed list; no expiry is applied. If the regex
                // fails, IsValid stays as the SerialKey constructor set it.
                if (key[3] == 'F')
                {
                    //Specail case for two specific keys. Only one is available for the product.
                    if(IsFullkeyTruncatedNameBlocked(truncatedName,(ProductName)productId, crc))
                    {
                        return new SerialKey(key)
                        {
                            CustomerName = customerName,
                            Type = SerialKeyType.Trial,
                            ExpirationDate = DateTime.MinValue,
                            IsValid = false,
                            Product = (ProductName)productId
                        };
                    }

                    var regex = new Regex(regexPattern);

                    var match = regex.Match(key);
                    if (match.Success)
                    {
                        serialKey.Type = SerialKeyType.Full;

                        var expireDate = keyArr[2];

                        var foundMatchingKey = false;
                        foreach (var date in importantDates)
                        {
                            if (date.ToString() == expireDate.ToString())
                            {
                                foundMatchingKey = true;
                                break;
                            }
                        }

                        serialKey.IsValid = foundMatchingKey;
                    }
                }
                else if (key[3] == 'T' ||
                    key[3] == 'R' ||
                    key[3] == 'D')
                {
                    var regex = new Regex(regexPattern);

                    var match = regex.Match(key);
                    if (match.Success)
                    {
                        if (key[3] == 'T')
                            serialKey.Type = SerialKeyType.Trial;
                        else if (key[3] == 'R')
                            serialKey.Type = SerialKeyType.Rental;
                        else if (key[3] == 'D')
                            serialKey.Type = SerialKeyType.Demo;

                        var strExpirationDate = keyArr[2];

                        // Segment 2 holds DateTime ticks. The key is valid only while those ticks
                        // exceed the current UTC ticks.
                        var expirationDate = new DateTime(long.Parse(strExpirationDate));

                        if (long.Parse(strExpirationDate) > DateTime.UtcNow.Ticks)
                            serialKey.IsValid = true;
                        else
                            serialKey.IsValid = false;

                        serialKey.ExpirationDate = expirationDate;
                    }
                }

                // The options selector picks its sources. '1' takes Options1 from the two
                // characters after the leading "I" of segment 0. '2' takes Options2 from the two
                // characters after the "A" of segment 5. '3' takes both, and 'D' takes neither.
                if (serialKey.IsValid)
                {
                    if (key[4] != 'D')
                    {
                        if (key[4] == '3')
                        {
                            serialKey.Options1 = new string(new[] { keyArr[0][1], keyArr[0][2] });
                            serialKey.Options2 = new string(new[] { keyArr[5][1], keyArr[5][2] });
                        }
                        else if (key[4] == '1')
                            serialKey.Options1 = new string(new[] { keyArr[0][1], keyArr[0][2] });
                        else if (key[4] == '2')
                            serialKey.Options2 = new string(new[] { keyArr[5][1], keyArr[5][2] });
                    }
                }

                return serialKey;
            }

            // A key whose signature fails to verify yields an empty SerialKey.
            return new SerialKey("");
        }

        /// <summary>
        /// This blocks full keys for two products only when both the name hash and the check
        /// segment match listed values.
        /// </summary>
        private static bool IsFullkeyTruncatedNameBlocked(string truncatedName, ProductName productId, string crc)
        {
            if(productId == ProductName.RailCloseCall || productId == ProductName.RoadCloseCall)
            {
                if (String.Equals(truncatedName, "yezwufAo7eLiByu5RW"))
                {
                    if (String.Equals(crc, "lvRK") || String.Equals(crc, "VPEr"))
                        return true;
                }
            }
            return false;
        }

        private static bool IsTruncatedNameBlocked(string truncatedName, ProductName productId)
        {
            if (productId == ProductName.RailCloseCall || productId == ProductName.RoadCloseCall)
            {
                if(String.Equals(truncatedName, "3MVkqToOHWaZvNrF4M") ||
                    String.Equals(truncatedName, "AofiNg79XUNX5oIAT4"))
                {
                    return true;
                }
                
            }
            return false;
        }

        /// <summary>
        /// Folds the 64-byte SHA-512 digest into 18 bytes. Slots start from digest bytes 5 to 22,
        /// and every digest byte is then XORed into slot i % 18 exactly once, wrapping indexes 0 to
        /// 4 at the end. Each byte picks a character modulo the 61-character alphabet; for example,
        /// byte 200 gives 200 % 61 = 17, which is 'r'.
        /// </summary>
        private static string TruncateName(string customerName, string alphabetAndNumber)
        {
            SHA512CryptoServiceProvider alg = new SHA512CryptoServiceProvider();

            var nameBytes = alg.ComputeHash(Strings.GetBytes(customerName));

            var bytes = new byte[18];
            int len = nameBytes.Length;
            for (int i = 0; i < len; i++)
            {
                if (i < 18)
                    bytes[i] = nameBytes[i + 5];
                else
                    bytes[i % 18] = (byte)(bytes[i % 18] ^ nameBytes[(i + 5) % len]);
            }

            var chars = new char[18];
            len = alphabetAndNumber.Length;
            for (int i = 0; i < 18; i++)
            {
                chars[i] = alphabetAndNumber[bytes[i % 18] % len];
            }

            return new string(chars);
        }

        /// <summary>
        /// Same idea with 4 slots: slot j is the XOR of digest bytes j, j+4, j+8 and so on through
        /// byte 63. Each slot then maps into the alphabet modulo its length.
        /// </summary>
        private static char[] GetCRC(string key, string alphabetAndNumber)
        {
            SHA512CryptoServiceProvider alg = new SHA512CryptoServiceProvider();

            var keyBytes = alg.ComputeHash(Strings.GetBytes(key));

            var bytes = new byte[4];
            int len = keyBytes.Length;
            for (int i = 0; i < len; i++)
            {
                if (i < 4)
                    bytes[i] = keyBytes[i];
                else
                    bytes[i % 4] = (byte)(bytes[i % 4] ^ keyBytes[i % len]);
            }

            var chars = new char[4];
            len = alphabetAndNumber.Length;
            for (int i = 0; i < 4; i++)
            {
                chars[i] = alphabetAndNumber[bytes[i % 4] % len];
            }

            return chars;
        }
    }
}
