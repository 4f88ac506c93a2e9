using System;

namespace VALRITO.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces
{
    /// <summary>
    /// Base Interface for the ExpressionType
    /// </summary>
    public interface ISearchFieldExpressionTypeBase
    {
        /// <summary>
        /// Unique GUID of the ExpressionType
        /// </summary>
        Guid PluginGUID { get; }

        /// <summary>
        /// Friendly Name of the ExpressionType
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Description of the ExpressionType
        /// </summary>
        string Description { get; }

        /// <summary>
        /// ID of the ExpressionType from the Database
        /// </summary>
        int SearchFieldExpressionTypeId { get; set; }
    }
}
