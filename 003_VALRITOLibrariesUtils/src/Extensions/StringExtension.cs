/*
 * Looks up a value in a semicolon-separated key=value string by matching the key
 * case-insensitively. The first match wins, and the result is empty when the input is blank or the
 * key is absent.
 */
namespace VALRITO.Libraries.Utils.Extensions
{
    public static class StringExtension
    {
        public static string GetServiceBusRelayAuthenticationValue(this string xApiKey, string key)
        {
            if (!string.IsNullOrWhiteSpace(xApiKey))
            {
                string[] xApiKeys = xApiKey.Split(';');

                foreach (var authSet in xApiKeys)
                {
                    if (authSet.ToLower().StartsWith(key.ToLower() + "="))
                    {
                        // The split limit of 2 keeps any later '=' signs in the value: "Key=ab=="
                        // with key "key" yields "ab==".
                        return authSet.Split(new[] { '=' }, 2)[1];
                    }
                }
            }

            return string.Empty;
        }
    }
}
