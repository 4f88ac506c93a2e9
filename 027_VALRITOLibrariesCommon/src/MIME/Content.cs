/*
 * Guesses a byte array's format by trying to parse it as JSON or XML; any exception, including one
 * from null input, yields false instead of propagating.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using Newtonsoft.Json.Linq;

namespace VALRITO.Libraries.Common.MIME
{
    public static class Content
    {
        public static bool IsProbablyJson(this byte[] input)
        {
            try
            {
                // The whole text, decoded as UTF-8, must parse as one JSON token to return true.
                JToken.Parse(Encoding.UTF8.GetString(input));
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool IsProbablyXml(this byte[] input)
        {
            try
            {
                var xr = new XmlTextReader(new MemoryStream(input))
                {
                    DtdProcessing = DtdProcessing.Ignore,
                };

                // Only the first node is read, so malformed content after it still returns true.
                return xr.Read();
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
