using System;
using System.Collections.Generic;
using System.IO;

namespace VALRITO.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces
{
    /// <summary>
    /// Interface for a SearchField Expression Type with FieldValues
    /// </summary>
    public interface ISearchFieldContextBodyFieldExpressionType : ISearchFieldExpressionTypeBase
    {
        /// <summary>
        /// Method to extract the value from the ContextBody.
        /// Usually to perform an XPath on an XML MessageBody with FieldValue.
        /// </summary>
        /// <param name="expression">Expression to extract</param>
        /// <param name="contextProperties">Properties of the current Context</param>
        /// <param name="bodyStream">Message Body</param>
        /// <param name="fieldValues">FieldValues for the Expression</param>
        /// <returns>Extracted values</returns>
        HashSet<string> ExtractValuesFromEvent(string expression, IDictionary<string, object> contextProperties, Stream bodyStream, IDictionary<string, object> fieldValues);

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
