/*
 * Describes one serial key: the key text given at construction, plus product, customer, key type,
 * expiry date and two option strings. IsValid starts false and is left for other code to set.
 */
using System;

namespace VALRITO.Libraries.Models.Generic.ProductSecurity
{
    public class SerialKey
    {
        public SerialKey(string key)
        {
            Key = key;
            IsValid = false;
        }

        public ProductName Product { get; set; }
        public string CustomerName { get; set; }
        public string Key { get; set; }
        public SerialKeyType Type { get; set; }
        public DateTime ExpirationDate { get; set; }
        public bool IsValid { get; set; }
        public string Options1 { get; set; }
        public string Options2 { get; set; }
    }
}
