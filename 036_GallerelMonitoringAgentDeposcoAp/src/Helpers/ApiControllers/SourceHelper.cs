/*
 * Builds the monitoring Source from the Deposco state already held in memory, without calling
 * Deposco itself. GetSource walks the Deposcos sorted by configuration name and adds an
 * application and a status resource for each. It then hands each of the two partner lists to
 * AddPartnerResources, which adds one resource per partner under the given category. Thresholds
 * are read from the settings through ActionsHelper only when that category's evaluation flag in
 * the configuration is on.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gallerel.Agent.Core.Services;
using Gallerel.Libraries.Contracts.MonitoringAgent.Pull;
using Gallerel.MonitoringAgent.Deposco.App.Helpers.Actions;
using Gallerel.MonitoringAgent.Deposco.App.Helpers.Evaluation;
using Gallerel.MonitoringAgent.Deposco.App.Models;
using Gallerel.MonitoringAgent.Deposco.App.Models.Deposco;
using Gallerel.MonitoringAgent.Deposco.App.Models.DeposcoApiResponses;
using Gallerel.MonitoringAgent.Deposco.App.Models.Settings;

namespace Gallerel.MonitoringAgent.Deposco.App.Helpers.ApiControllers
{
    public static class SourceHelper
    {
        /// <summary>
        /// One application per Deposco in the holder, with a "Deposco" resource telling whether its
        /// last read worked and, per trading partner, a resource for its new sales orders and one for
        /// those to ship by today, each with the worst status of its orders.
        /// </summary>
        public static Task<Source> GetSource(DeposcoInternalHolder deposcoInternalHolder, ISettingsService<SettingsModel> settingsService)
        {
            // Categories are filled in up front. Applications and resources are appended below, so
            // each ApplicationId depends on the order of the loop.
            var source = new Source { Categories = CategoryTypes.GetCategories() };

            foreach (var deposco in deposcoInternalHolder.Deposcos.Values.OrderBy(deposco => deposco.Configuration.Name))
            {
                var configuration = deposco.Configuration;
                // Ids count up from 1 in name order: Deposcos named B and A get A = 1 and B = 2.
                // The same set of names always yields the same ids.
                var application = new Application { ApplicationId = source.Applications.Count + 1, Name = configuration.Name, Description = configuration.TenantCode };
                source.Applications.Add(application);

                // The Deposco's own resource reflects only whether its stored Exception is null. A
                // failure shows Error, with the exception message after the
                // TradingPartnersUnavailable text; success gives an empty log text.
                source.Resources.Add(new Resource
                {
                    Name = configuration.Name,
                    CategoryId = CategoryTypes.DEPOSCO.CategoryId,
                    ApplicationId = application.ApplicationId,
                    StatusCode = deposco.Exception == null ? ResourceStatusCode.Success : ResourceStatusCode.Error,
                    LogText = deposco.Exception == null ? "" : $"{LogTextMessages.TradingPartnersUnavailable} {deposco.Exception.Message}"
                });

                // Both lists come from the same Deposco object. A partner gets one resource per
                // category, so the same partner name can appear twice under one application.
                AddPartnerResources(source, application, CategoryTypes.NEWSALESORDERS, deposco.GetTradingPartnersNewSalesOrdersResponse(), configuration.EnableNewSalesOrdersThresholdEvaluation, settingsService);
                AddPartnerResources(source, application, CategoryTypes.SLASALESORDERS, deposco.GetTradingPartnersNewSalesOrdersSlaTodayResponse(), configuration.EnableSLAOrdersThresholdEvaluation, settingsService);
            }

            return Task.FromResult(source);
        }

        /// <summary>
        /// Without threshold evaluation a partner's resource stays Success and only counts its orders.
        /// </summary>
        private static void AddPartnerResources(Source source, Application application, Category category, List<PartnerSalesOrdersResponse> partners, bool evaluate, ISettingsService<SettingsModel> settingsService)
        {
            foreach (var partner in partners)
            {
                var statusCode = ResourceStatusCode.Success;
                if (evaluate)
                {
                    // The out value of GetTimeSpanThreshold is discarded; only the returned
                    // threshold feeds the check of the partner's orders.
                    var threshold = ActionsHelper.GetTimeSpanThreshold(settingsService, application.Name, partner.PartnerName, category.CategoryId, out _);
                    statusCode = EvaluationHelper.CheckIfAnyOrderExceededThreshold(partner.Order, threshold);
                }

                // LogText holds the order count in both categories, e.g. "3 new sales order(s)"
                // for a partner with three orders.
                source.Resources.Add(new Resource
                {
                    Name = partner.PartnerName,
                    CategoryId = category.CategoryId,
                    ApplicationId = application.ApplicationId,
                    StatusCode = statusCode,
                    LogText = $"{partner.Order.Count} new sales order(s)"
                });
            }
        }
    }
}
