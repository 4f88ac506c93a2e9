using System.IO;

namespace VALRITO.Libraries.Plugins.Core.MessageEncodingPlugin.Interfaces
{
    /// <summary>
    /// Returns the data as UTF-8 and reports the detected source encoding through the out
    /// parameter.
    /// </summary>
    public interface IMessageEncodingPluginConvert : IMessageEncodingPluginBase
    {
        /// <summary>
        /// Method to convert the data to UTF8
        /// </summary>
        /// <param name="data">Data to convert</param>
        /// <param name="encoding">Encoding of the data</param>
        /// <returns>Converted UTF8 data</returns>
        MemoryStream Convert(MemoryStream data, out string encoding);
    }
}
