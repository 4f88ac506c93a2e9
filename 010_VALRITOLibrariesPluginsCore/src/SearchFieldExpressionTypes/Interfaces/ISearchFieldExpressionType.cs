using System.IO;

namespace VALRITO.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces
{
    /// <summary>
    /// Interface for a SearchField ExpressionType
    /// </summary>
    public interface ISearchFieldExpressionType : ISearchFieldExpressionTypeBase
    {
        /// <summary>
        /// Method to extract the value from the message.
        /// Usually to perform an XPath on an XML MessageBody.
        /// </summary>
        /// <param name="expression">Expression to extract</param>
        /// <param name="stream">Message Body</param>
        /// <returns>Extracted values</returns>

        string ExtractValueFromMessage(string expression, Stream stream);
    }
}
