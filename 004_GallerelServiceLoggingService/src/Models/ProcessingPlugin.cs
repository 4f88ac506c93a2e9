/*
 * Pairs a search field expression type configuration with the plugin instance that handles it.
 */
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces;

namespace Gallerel.Service.LoggingService.Models
{
    public class ProcessingPlugin
    {
        public SearchFieldExpressionType SearchFieldExpressionType { get; set; }
        public ISearchFieldExpressionTypeBase Plugin { get; set; }

        /// <summary>
        /// Stays false until Plugin is set.
        /// </summary>
        public bool Loaded => Plugin != null;
    }
}
