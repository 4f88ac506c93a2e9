using System;
using System.Collections.Generic;
using System.IO;

namespace VALRITO.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces
{
    /// <summary>
    /// Interface for a SearchField ExpressionType with multiple expressions
    /// </summary>
    public interface ISearchFieldContextBodyMultipleExpressionType : ISearchFieldExpressionTypeBase
    {
        /// <summary>
        /// Method to extract the value from the ContextBody.
        /// Usually to perform an XPath on an XML MessageBody.
        /// </summary>
        /// <param name="expressions">Expressions to extract</param>
        /// <param name="contextProperties">Properties of the current Context</param>
        /// <param name="bodyStream">Message Body</param>
        /// <returns>Extracted values</returns>
        Dictionary<int, HashSet<string>> ExtractValuesFromEvent(List<KeyValuePair<int, string>> expressions, IDictionary<string, object> contextProperties, Stream bodyStream);

        /// <summary>
        /// WebSite/Github of the SearchField ExpressionType
        /// </summary>
        string WebSite { get; }

        /// <summary>
        /// Settings Schema of the SearchField ExpressionType
        /// </summary>
        string SettingsSchema { get; }

        /// <summary>
        /// Version of the SearchField ExpressionType
        /// </summary>
        string Version { get; }

        /// <summary>
        /// Method to update the settings in the database
        /// </summary>
        /// <param name="expression">Expression to update</param>
        /// <returns></returns>
        string UpdateExpression(string expression);
    }
}
