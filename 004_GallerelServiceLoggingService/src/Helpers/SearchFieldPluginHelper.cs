using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using VALRITO.Libraries.Common.Assemblies;
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces;
using Gallerel.Service.LoggingService.Models;

namespace Gallerel.Service.LoggingService.Helpers
{
    /// <summary>
    /// Loads search field expression type plug-ins from a folder and ties each one to its
    /// expression type row (found by plug-in GUID) in the configuration database.
    /// </summary>
    public class SearchFieldPluginHelper
    {
        private readonly SearchFieldManager _searchFieldManager;

        public SearchFieldPluginHelper(string currentUser, string connectionString)
        {
            _searchFieldManager = new SearchFieldManager(connectionString, currentUser);
        }

        /// <summary>
        /// One instance of every class of type T in the folder's DLLs; files or classes that fail
        /// to load are added to notLoadedPluginInstances.
        /// </summary>
        public List<T> GetPlugins<T>(string folder, List<PluginLoadingError> notLoadedPluginInstances) where T : class, ISearchFieldExpressionTypeBase
        {
            var plugins = Plugins.GetPluginsSafe<T>(folder, out var errors);
            notLoadedPluginInstances?.AddRange(errors);
            return plugins;
        }

        /// <summary>
        /// Gives every loaded plug-in without an expression type its row: the one with the plug-in's
        /// GUID, or a new one. With updateRegistered the name and description of a found row are
        /// saved from the plug-in.
        /// </summary>
        public void RegisterPlugins(ref ConcurrentBag<ProcessingPlugin> processingPlugins, bool updateRegistered)
        {
            var registered = _searchFieldManager.GetAllSearchFieldExpressionTypes(false);

            foreach (var processingPlugin in processingPlugins.Where(p => p.Loaded && p.SearchFieldExpressionType == null))
            {
                var plugin = processingPlugin.Plugin;
                var expressionType = registered.FirstOrDefault(t => t.Assembly != null && t.Assembly.PluginGUID == plugin.PluginGUID);

                if (expressionType == null || updateRegistered)
                {
                    expressionType = expressionType ?? new SearchFieldExpressionType { Assembly = new SearchFieldExpressionTypeAssembly { PluginGUID = plugin.PluginGUID } };
                    expressionType.Name = plugin.Name;
                    expressionType.Description = plugin.Description;
                    expressionType = expressionType.SearchFieldExpressionTypeId.HasValue
                        ? _searchFieldManager.Update(expressionType, SequentialGuid.NewSequentialGuid())
                        : _searchFieldManager.Insert(expressionType, SequentialGuid.NewSequentialGuid());
                }

                plugin.SearchFieldExpressionTypeId = expressionType.SearchFieldExpressionTypeId.GetValueOrDefault();
                processingPlugin.SearchFieldExpressionType = expressionType;
            }
        }
    }
}
