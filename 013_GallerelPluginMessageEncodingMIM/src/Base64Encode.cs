using VALRITO.Libraries.Plugins.Core.MessageEncodingPlugin;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace Gallerel.Plugin.MessageEncoding.MIME
{
    /// <summary>
    /// Encoder for Base64
    /// </summary>
    /// <seealso cref="VALRITO.Libraries.Plugins.Core.MessageEncodingPlugin.MessageEncodingPluginConvert" />
    public sealed class Base64Encode : MessageEncodingPluginConvert
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Base64Encode" /> class.
        /// </summary>
        public Base64Encode()
        { }

        /// <summary>
        /// Gets the unique plug-in identifier.
        /// </summary>
        /// <value> The plug-in identifier. </value>
        public override Guid PluginGUID => Guid.Parse("10CDA93A-CC22-4134-A28F-61806A791355");

        /// <summary>
        /// Gets the convert plug-in name.
        /// </summary>
        /// <value> The name. </value>
        public override string Name => "Base64 Encode";

        /// <summary>
        /// Gets the convert plug-in description.
        /// </summary>
        /// <value> The description. </value>
        public override string Description => "Converts the text into encoded Base64 string";

        /// <summary>
        /// Gets the convert plug-in version.
        /// </summary>
        /// <value> The version. </value>
        public override string Version
        {
            get
            {
                // The version comes from the file version of the plug-in assembly on disk, not
                // from its assembly version.
                Assembly executingAssembly = Assembly.GetExecutingAssembly();
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(executingAssembly.Location);
                return versionInfo.FileVersion;
            }
        }

        /// <summary>
        /// Converts the specified data.
        /// </summary>
        /// <param name="data">            The data.</param>
        /// <param name="encoding">        The encoding.</param>
        /// <returns> Converted data </returns>
        public override MemoryStream Convert(MemoryStream data, out string encoding)
        {
            // Base64 output is plain ASCII, which reads the same as UTF-8.
            encoding = "utf-8";

            MemoryStream outData = new MemoryStream();

            // This transform adds no line breaks, so the output is one unbroken Base64 line; for
            // example 3 input bytes become 4 characters, and 4 bytes become 8 with padding.
            using (var transform = new ToBase64Transform())
            using (var cryptoStream = new CryptoStream(data, transform, CryptoStreamMode.Read))
            {
                // Encoding starts at the input's current position; the input is disposed with the
                // crypto stream.
                cryptoStream.CopyTo(outData);
                outData.Position = 0;
            }

            return outData;
        }
    }
}
