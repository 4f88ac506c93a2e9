using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Plugins.Core.MessageEncodingPlugin;
using MimeKit;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Gallerel.Plugin.MessageEncoding.MIME
{
    /// <summary>
    /// Converter from a MIME mail to its text body
    /// </summary>
    /// <seealso cref="VALRITO.Libraries.Plugins.Core.MessageEncodingPlugin.MessageEncodingPluginConvert" />
    public sealed class MailToText : MessageEncodingPluginConvert
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MailToText" /> class.
        /// </summary>
        public MailToText()
        { }

        /// <summary>
        /// Gets the unique plug-in identifier.
        /// </summary>
        /// <value> The plug-in identifier. </value>
        public override Guid PluginGUID => Guid.Parse("6A1C8404-C534-40DE-89D2-58E22CB47F22");

        /// <summary>
        /// Gets the convert plug-in name.
        /// </summary>
        /// <value> The name. </value>
        public override string Name => "MIME Mail to Text";

        /// <summary>
        /// Gets the convert plug-in description.
        /// </summary>
        /// <value> The description. </value>
        public override string Description => "Converts a encoded Base64 mail to readable text";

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
            encoding = "utf-8";

            // Holds the body's charset while the worker runs; it is copied to the out parameter
            // only if parsing finished in time.
            string internalEncoding = "utf-8";

            MemoryStream outData = null;

            try
            {
                var cancelSource = new CancellationTokenSource();

                // Parsing runs on its own thread so that input which is not a mail cannot hold the
                // caller for more than about a second.
                var thread = new Thread(() =>
                {
                    try
                    {
                        // The token lets the timeout stop a parse that is still running.
                        var mimeMessage = MimeMessage.Load(data, cancelSource.Token);

                        // Only a single-part text body is converted; multipart mails and other
                        // bodies leave the input unchanged.
                        if (mimeMessage.Body is TextPart)
                        {
                            var body = (TextPart)mimeMessage.Body;

                            Encoding e = System.Text.Encoding.UTF8;

                            try
                            {
                                // An unknown or missing charset throws here and is ignored, so the
                                // text is read as UTF-8 and reported as UTF-8.
                                e = System.Text.Encoding.GetEncoding(body.ContentType.Charset);
                                internalEncoding = body.ContentType.Charset;
                            }
                            catch
                            { }

                            string text = body.GetText(e);

                            if (text != null)
                            {
                                outData = text.GenerateStreamFromString();
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        Console.WriteLine("Canceled!");
                    }
                    catch (FormatException)
                    {
                        // Not a mail: outData stays null and the input comes back unchanged.
                    }
                });

                thread.Start();

                // After one second the parse is canceled, and whatever it produced is discarded
                // below.
                if (!thread.Join(TimeSpan.FromSeconds(1)))
                {
                    cancelSource.Cancel();
                }

                // The result is used only when the worker finished inside the time limit.
                if (!cancelSource.IsCancellationRequested)
                {
                    encoding = internalEncoding;

                    if (outData != null)
                    {
                        // The returned stream holds the text body instead of the raw mail.
                        data = outData;
                    }
                }
            }
            catch
            {
            }

            // Rewind whichever stream is returned, the text body or the unchanged input, so the
            // caller reads from the start.
            data.Position = 0;

            return data;
        }
    }
}
