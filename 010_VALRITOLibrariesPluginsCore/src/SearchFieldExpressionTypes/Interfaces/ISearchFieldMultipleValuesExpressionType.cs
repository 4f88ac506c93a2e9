using System.Collections.Generic;
using System.IO;

namespace VALRITO.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces
{
    /// <summary>
    /// Interface for a SearchField ExpressionType with Multiple Values
    /// </summary>
    public interface ISearchFieldMultipleValuesExpressionType : ISearchFieldExpressionTypeBase
    {
        /// <summary>
        /// Method to extract multiple Values from the message.
        /// Usually to perform an XPath on an XML MessageBody.
        /// </summary>
        /// <param name="expression">Expression to extract</param>
        /// <param name="stream">Message Body</param>
        /// <returns>Extracted values</returns>
        List<string> ExtractValuesFromMessage(string expression, Stream stream);
    }
}
