using VALRITO.Libraries.Plugins.Core.MessageEncodingPlugin;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace Gallerel.Plugin.MessageEncoding.MIME
{
    /// <summary>
    /// Decoder for Base64
    /// </summary>
    /// <seealso cref="VALRITO.Libraries.Plugins.Core.MessageEncodingPlugin.MessageEncodingPluginConvert" />
    public sealed class Base64Decode : MessageEncodingPluginConvert
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Base64Decode" /> class.
        /// </summary>
        public Base64Decode()
        { }

        /// <summary>
        /// Gets the unique plug-in identifier.
        /// </summary>
        /// <value> The plug-in identifier. </value>
        public override Guid PluginGUID => Guid.Parse("10CDA93A-CC22-4134-A28F-61806A791354");

        /// <summary>
        /// Gets the convert plug-in name.
        /// </summary>
        /// <value> The name. </value>
        public override string Name => "Base64 Decode";

        /// <summary>
        /// Gets the convert plug-in description.
        /// </summary>
        /// <value> The description. </value>
        public override string Description => "Converts encoded Base64 text into a string";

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
            // The decoded bytes are reported as UTF-8 whatever the encoded text actually held.
            encoding = "utf-8";

            MemoryStream outData = new MemoryStream();

            // Whitespace such as line breaks inside the Base64 text is skipped, so wrapped input
            // decodes the same as a single line.
            using (var transform = new FromBase64Transform(FromBase64TransformMode.IgnoreWhiteSpaces))
            using (var cryptoStream = new CryptoStream(data, transform, CryptoStreamMode.Read))
            {
                // Reading drives the transform from the input's current position to its end; the
                // input is disposed with the crypto stream.
                cryptoStream.CopyTo(outData);
            }

            // Rewind so the caller reads the decoded bytes from the start.
            outData.Position = 0;

            return outData;
        }
    }
}
