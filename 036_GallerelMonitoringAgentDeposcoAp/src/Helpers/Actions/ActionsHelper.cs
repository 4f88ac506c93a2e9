using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Agent.Core.Services;
using Gallerel.MonitoringAgent.Deposco.App.Models;
using Gallerel.MonitoringAgent.Deposco.App.Models.Deposco;
using Gallerel.MonitoringAgent.Deposco.App.Models.Settings;
using VALRITO.Libraries.Common.Generic;
using Action = VALRITO.Libraries.Models.Generic.Mustache.Actions.Action;

namespace Gallerel.MonitoringAgent.Deposco.App.Helpers.Actions
{
    public static class ActionsHelper
    {
        /// <summary>
        /// The actions a sales-order resource offers; Name is the route that runs it.
        /// </summary>
        private static readonly List<Action> _actions = new()
        {
            new Action { ActionId = new Guid("6a1f3c52-0d7e-4b8a-9c1e-2f4d5b6a7c81"), Name = "api/getSalesOrders", DisplayName = "Sales orders", Description = "Shows the partner's new sales orders older than the warning time span.", Method = "GET" },
            new Action { ActionId = new Guid("6a1f3c52-0d7e-4b8a-9c1e-2f4d5b6a7c82"), Name = "api/edit", DisplayName = "Edit thresholds", Description = "Shows the partner's warning and error time spans for editing.", Method = "GET" },
            new Action { ActionId = new Guid("6a1f3c52-0d7e-4b8a-9c1e-2f4d5b6a7c83"), Name = "api/save", DisplayName = "Save thresholds", Description = "Saves the partner's warning and error time spans.", Method = "POST" }
        };

        /// <summary>
        /// The actions whose name or display name contains the filter (any case); all for an empty filter.
        /// </summary>
        public static List<Action> GetActions(string filter)
        {
            return _actions.Where(action => string.IsNullOrEmpty(filter)
                || action.Name.Contains(filter, StringComparison.OrdinalIgnoreCase)
                || action.DisplayName.Contains(filter, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>
        /// The Deposco configuration named as the application, or null.
        /// </summary>
        public static DeposcoConfiguration GetMatchingDeposcoConfiguration(ISettingsService<SettingsModel> settingsService, string applicationName)
        {
            return settingsService.CurrentValue.DeposcosConfigurations?.FirstOrDefault(configuration => Strings.Compare(configuration.Name, applicationName));
        }

        /// <summary>
        /// The id of the category with that name (any case), or 0.
        /// </summary>
        public static int GetCategoryIdFromCategoryname(string categoryName)
        {
            return CategoryTypes.GetCategories().FirstOrDefault(category => Strings.Compare(category.Name, categoryName, true))?.CategoryId ?? 0;
        }

        /// <summary>
        /// The partner's own threshold for the category, else the configuration's global one.
        /// isNew is true when the partner has no threshold entry of its own.
        /// </summary>
        public static TimeSpanThreshold GetTimeSpanThreshold(ISettingsService<SettingsModel> settingsService, string applicationName, string resourceName, int categoryId, out bool isNew)
        {
            var configuration = GetMatchingDeposcoConfiguration(settingsService, applicationName)
                ?? throw new ArgumentException($"No Deposco configuration is named '{applicationName}'.", nameof(applicationName));

            return configuration.GetSpecificThresholdForCategory(categoryId, resourceName, out isNew) ?? configuration.GetGlobalThreshold(categoryId);
        }

        /// <summary>
        /// The given page (from 1) of NumberOfItemsPerPage items; totalRecords is the whole count.
        /// </summary>
        public static List<T> ToPaginatedList<T>(List<T> list, int page, out int totalRecords)
        {
            totalRecords = list.Count;
            return list.Skip((page - 1) * Constants.NumberOfItemsPerPage).Take(Constants.NumberOfItemsPerPage).ToList();
        }
    }
}
