/*
 * Picks and caches the shared IDecompress from the MessageDecompressor AppSettings value. An empty
 * or missing value, or "biztalk" in any letter case, throws; any other value selects
 * DTASpyDecompressor.
 */
using System;
using System.Configuration;
using System.Diagnostics;

namespace VALRITO.Libraries.Packager
{
    public class DecompressorFactory
    {
        /// <summary>
        /// Read once at type initialisation, so later changes to the configuration are not seen.
        /// </summary>
        private static readonly string config = ConfigurationManager.AppSettings["MessageDecompressor"];
        private static IDecompress decompressor = null;

        public static IDecompress Decompressor
        {
            get
            {
                // Built on first access and reused; a throw leaves the field null, so each later
                // access throws again.
                if (decompressor == null)
                {
                    if (string.IsNullOrEmpty(config))
                    {
                        var message = "MessageDecompressor setting is missing in AppSettings configuration.";
                        Trace.WriteLine(message);
                        throw new InvalidOperationException(message);
                    }
                    else if (config.ToLower() == "biztalk")
                    {
                        throw new System.NotImplementedException("The BizTalk decompressor is no longer implemented as a part in the default Gallerel binaries");
                    }
                    else
                    {
                        // For example "default" or "spy" both land here.
                        decompressor = new DTASpyDecompressor();
                    }
                }

                return decompressor;
            }
        }
    }
}
