using VALRITO.Libraries.Plugins.Core.SearchFieldExpressionTypes.Models;
using System.Collections.Generic;
using System.IO;

namespace VALRITO.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces
{
    /// <summary>
    /// Resolves expressions in two steps: values found in the body, such as header names, are used
    /// to resolve a further expression. The result is a HashSet, so duplicate resolved values are
    /// returned once.
    /// </summary>
    public interface IExpressionResolver
    {
        /// <summary>
        /// Method to resolve expressions in body or one expression using another expression.
        /// Example: The headers are in the body and the header names must be used to resolve the expression as a second step.
        /// </summary>
        /// <param name="contextProperties">ContextProperties of the current event</param>
        /// <param name="bodyStream">Body message stream</param>
        /// <param name="bodyInputSelection">Inputselection which is used to resolve the ${EventMessageBody} variable in the expressions</param>
        /// <param name="contextKeySelected">Selected ContextProperty for the Parameter or the Default Value which should send as parameter</param>
        /// <param name="contextInputSelection">Inputselection for the ContextProperty</param>
        /// <returns></returns>
        HashSet<string> ResolveExpressions(IDictionary<string, object> contextProperties, Stream bodyStream, InputSelection bodyInputSelection, string contextKeySelected, InputSelection contextInputSelection);
    }
}
