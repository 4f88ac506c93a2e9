/*
 * Holds one configured account's connection settings and its warning and error time thresholds.
 * There is a global pair per category, plus optional per-partner overrides in
 * SpecificPartnerOrders. Lookups and edits choose a slot by comparing the category id with
 * CategoryTypes.NEWSALESORDERS (3) or CategoryTypes.SLASALESORDERS (2); any other id matches no
 * slot. AddOrUpdateSpecificSalesOrders changes the same list that GetSpecificThresholdForCategory
 * reads, so an edit is seen by the next lookup on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Linq;
using VALRITO.Libraries.Common.Generic;
using Gallerel.Agent.Core.Services;
using log4net;
using Gallerel.MonitoringAgent.Deposco.App.Models.Deposco;
using Gallerel.MonitoringAgent.Deposco.App.Models.ViewModels;

namespace Gallerel.MonitoringAgent.Deposco.App.Models.Settings
{
    public class DeposcoConfiguration
    {
        /// <summary>
        /// One static logger shared by every instance of this class.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger("Gallerel Monitoring Agent - (Deposco Configuration)");

        /// <summary>
        /// Global thresholds that GetGlobalThreshold returns for category 3 and category 2.
        /// </summary>
        public TimeSpanThreshold NewSalesOrders { get; set; }
        public TimeSpanThreshold SlaSalesOrders { get; set; }
        /// <summary>
        /// Per-partner overrides matched by PartnerName. Both the lookup and the edit method read
        /// this list without a null check, so it must be set before either runs.
        /// </summary>
        public List<SpecificPartnerOrders> SpecificPartnerOrders { get; set; }

        public bool Enabled { get; set; }
        public string Name { get; set; }
        public string TenantCode { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string APIBaseUri { get; set; }

        public bool EnableNewSalesOrdersThresholdEvaluation { get; set; }

        public bool EnableSLAOrdersThresholdEvaluation { get; set; }

        /// <summary>
        /// Returns NewSalesOrders for category 3 and SlaSalesOrders for category 2. Any other id
        /// gets null and an Info log. The debug lines read both time spans, so the chosen global
        /// threshold must not be null.
        /// </summary>
        internal TimeSpanThreshold GetGlobalThreshold(int categoryId)
        {
            TimeSpanThreshold threshold = null;
            if (categoryId == CategoryTypes.NEWSALESORDERS.CategoryId)
            {
                threshold = this.NewSalesOrders;
                _log.Debug($"Found global threshold configuration for (NEW ORDERS) for the provided Category Id: {categoryId}, TimeSpanThreshold: Error - {threshold.ErrorTimeSpan.ToReadableString()}, Warning - {threshold.WarningTimeSpan.ToReadableString()}");
            }
            else if (categoryId == CategoryTypes.SLASALESORDERS.CategoryId)
            {
                threshold = this.SlaSalesOrders;
                _log.Debug($"Found global threshold configuration for (SLA ORDERS) for the provided Category Id: {categoryId}, TimeSpanThreshold: Error - {threshold.ErrorTimeSpan.ToReadableString()}, Warning - {threshold.WarningTimeSpan.ToReadableString()}");
            }
            else
            {
                _log.Info($"Failed to get global threshold configuration for the provided Category Id: {categoryId}");
            }
            return threshold;
        }

        /// <summary>
        /// True only when UserName, Password and TenantCode all hold non-whitespace text; Name and
        /// APIBaseUri are not checked.
        /// </summary>
        public bool Validate()
        {
            return !String.IsNullOrWhiteSpace(this.UserName) && !String.IsNullOrWhiteSpace(this.Password) && !String.IsNullOrWhiteSpace(this.TenantCode);
        }

        /// <summary>
        /// Finds the override for resourceName and returns its threshold for the category. isNew
        /// stays true only when no entry exists for that partner. If the entry exists but has no
        /// threshold for this category, the method returns null and sets isNew to false. For
        /// example, a partner with only NewSalesOrders set, asked for category 2, gives null and
        /// false.
        /// </summary>
        public TimeSpanThreshold GetSpecificThresholdForCategory(int categoryId, string resourceName, out bool isNew)
        {
            TimeSpanThreshold threshold = null;
            isNew = true;
            // The first match wins, so any later entry with the same PartnerName is never read
            // here.
            var specificConfiguration = this.SpecificPartnerOrders.FirstOrDefault(config => Strings.Compare(resourceName, config.PartnerName, true));
            if (specificConfiguration != null)
            {
                isNew = false;
                if (categoryId == CategoryTypes.NEWSALESORDERS.CategoryId)
                {
                    threshold = specificConfiguration.NewSalesOrders;
                    // Unlike the global lookup, a missing per-partner threshold is allowed here
                    // and is simply returned as null.
                    if(threshold != null)
                    {
                        _log.Debug($"Found specific threshold configuration for (NEW ORDERS) for the provided Category Id: {categoryId}, TimeSpanThreshold: Error - {threshold.ErrorTimeSpan.ToReadableString()}, Warning - {threshold.WarningTimeSpan.ToReadableString()}");
                    }                    
                }
                else if (categoryId == CategoryTypes.SLASALESORDERS.CategoryId) 
                {
                    threshold = specificConfiguration.SlaSalesOrders;
                    if (threshold != null)
                    {
                        _log.Debug($"Found specific threshold configuration for (SLA ORDERS) for the provided Category Id: {categoryId}, TimeSpanThreshold: Error - {threshold.ErrorTimeSpan.ToReadableString()}, Warning - {threshold.WarningTimeSpan.ToReadableString()}");
                    }
                }
                else
                {
                    _log.Info($"Failed to get specific threshold configuration for the provided Category Id: {categoryId}");
                }
            }
            else
            {
                _log.Info("Failed to find specific partner orders for the provided resourceName: "+ resourceName);
            }
            return threshold;
        }

        /// <summary>
        /// Copies the edit form's warning and error spans into resourceName's override, creating
        /// the entry if none matches. Only category 3 or 2 writes a threshold. For any other id, a
        /// new entry is still added with both thresholds null, and an existing entry is left
        /// unchanged. tenantCode is used only when the entry is created.
        /// </summary>
        internal void AddOrUpdateSpecificSalesOrders(EditViewModel editViewModel, string tenantCode, string resourceName, int categoryId)
        {
            // Uses the same match as the lookup, so an edit lands on the entry that
            // GetSpecificThresholdForCategory finds.
            var specificConfiguration = this.SpecificPartnerOrders.FirstOrDefault(config => Strings.Compare(resourceName, config.PartnerName, true));
            if (specificConfiguration == null)
            {
                // Uses resourceName as PartnerName, so a later lookup for the same name finds this
                // entry.
                var newSpecific = new SpecificPartnerOrders() {  PartnerName = resourceName, TenantCode = tenantCode };              
                if (categoryId == CategoryTypes.NEWSALESORDERS.CategoryId)
                {
                    newSpecific.NewSalesOrders = new TimeSpanThreshold() { WarningTimeSpan = editViewModel.WarningTimeSpan, ErrorTimeSpan = editViewModel.ErrorTimeSpan };

                }
                else if (categoryId == CategoryTypes.SLASALESORDERS.CategoryId)
                {
                    newSpecific.SlaSalesOrders = new TimeSpanThreshold() { WarningTimeSpan = editViewModel.WarningTimeSpan, ErrorTimeSpan = editViewModel.ErrorTimeSpan };
                }
                this.SpecificPartnerOrders.Add(newSpecific);
            }
            else
            {
                // Creates a missing threshold object first so the assignments below have something
                // to write into; only the slot for this category is created.
                if (specificConfiguration.NewSalesOrders == null && categoryId == CategoryTypes.NEWSALESORDERS.CategoryId)
                {
                    specificConfiguration.NewSalesOrders = new TimeSpanThreshold();
                }
                if (specificConfiguration.SlaSalesOrders == null && categoryId == CategoryTypes.SLASALESORDERS.CategoryId)
                {
                    specificConfiguration.SlaSalesOrders = new TimeSpanThreshold();
                }
                // Both spans are overwritten; the new values replace the old ones rather than
                // merging with them.
                if (categoryId == CategoryTypes.NEWSALESORDERS.CategoryId)
                {
                    specificConfiguration.NewSalesOrders.WarningTimeSpan = editViewModel.WarningTimeSpan;
                    specificConfiguration.NewSalesOrders.ErrorTimeSpan = editViewModel.ErrorTimeSpan;

                }
                else if (categoryId == CategoryTypes.SLASALESORDERS.CategoryId)
                {
                    specificConfiguration.SlaSalesOrders.WarningTimeSpan = editViewModel.WarningTimeSpan;
                    specificConfiguration.SlaSalesOrders.ErrorTimeSpan = editViewModel.ErrorTimeSpan;
                }
            }
        }
    }

    /// <summary>
    /// One partner's override; when a threshold here is null, the specific lookup returns null for
    /// that category.
    /// </summary>
    public class SpecificPartnerOrders
    {
        public string PartnerName { get; set; }        
        public string TenantCode { get; set; }        
        public TimeSpanThreshold NewSalesOrders { get; set; }
        public TimeSpanThreshold SlaSalesOrders { get; set; }        
    }

    /// <summary>
    /// A threshold that also carries a UseGlobalSettings flag.
    /// </summary>
    public class GlobalTimeSpanThreshold : TimeSpanThreshold
    {
        public bool UseGlobalSettings { get; set; }
    }
}
