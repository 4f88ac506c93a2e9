using System;
using System.Text;

namespace Gallerel.MonitoringAgent.Deposco.App.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Base64 of the string's UTF-8 bytes.
        /// </summary>
        public static string ToBase64(this string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }
    }
}
