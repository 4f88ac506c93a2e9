/*
 * Describes the SettingsModel as a list of form field schemas and returns it as JSON for a remote
 * editor. Each SchemaInput pairs a property path with a field type, a label and help text. The
 * per-Deposco fields sit inside a SchemaRepeat over DeposcosConfigurations, so the editor can add
 * one block per integration.
 */
using System.Collections.Generic;
using Gallerel.MonitoringAgent.Deposco.App.Models;
using Gallerel.MonitoringAgent.Deposco.App.Models.Settings;
using Newtonsoft.Json;
using VALRITO.Models.Generic.AutoFields.Schemas;
using VALRITO.Models.Generic.AutoFields.Schemas.Interfaces;
using VALRITO.Models.Generic.AutoFields.Types;

namespace Gallerel.MonitoringAgent.Deposco.App.Helpers.RemoteConfiguration
{
    public static class RemoteConfigurationHelper
    {
        /// <summary>
        /// The form schema (JSON) for editing the SettingsModel remotely.
        /// </summary>
        public static string GetSchema()
        {
            // Field ids are property paths relative to one DeposcoConfiguration. Dotted ids such
            // as NewSalesOrders.WarningTimeSpan reach into its nested threshold objects. Each
            // threshold label is its prefix joined directly to a Constants value, with no space
            // added here.
            var deposcoConfiguration = new List<ISchema>
            {
                new SchemaInput("Name", FieldType.text, "Name", "Unique name of the Deposco integration."),
                new SchemaInput("Enabled", FieldType.checkbox, "Enabled", "Monitor this Deposco integration."),
                new SchemaInput("TenantCode", FieldType.text, "Tenant code", "The Deposco tenant."),
                new SchemaInput("UserName", FieldType.text, "User name", "User of the Deposco API."),
                new SchemaInput("Password", FieldType.password, "Password", "Password of the Deposco API user."),
                new SchemaInput("APIBaseUri", FieldType.text, "API base URI", "Address of the Deposco API."),
                new SchemaInput("EnableNewSalesOrdersThresholdEvaluation", FieldType.checkbox, "Evaluate new sales orders", "Give new sales orders a status from their thresholds."),
                new SchemaInput("EnableSLAOrdersThresholdEvaluation", FieldType.checkbox, "Evaluate SLA sales orders", "Give sales orders to ship today a status from their thresholds."),
                new SchemaInput("NewSalesOrders.WarningTimeSpan", FieldType.text, "New sales orders" + Constants.WARNINGTIMESPAN, Constants.WarningTimeSpanDescription),
                new SchemaInput("NewSalesOrders.ErrorTimeSpan", FieldType.text, "New sales orders" + Constants.ERRORTIMESPAN, Constants.ErrorTimeSpanDescription),
                new SchemaInput("SlaSalesOrders.WarningTimeSpan", FieldType.text, "SLA sales orders" + Constants.WARNINGTIMESPAN, Constants.WarningTimeSpanDescription),
                new SchemaInput("SlaSalesOrders.ErrorTimeSpan", FieldType.text, "SLA sales orders" + Constants.ERRORTIMESPAN, Constants.ErrorTimeSpanDescription)
            };

            // Top-level fields, named by SettingsModel property names. The repeat's last argument
            // is a DeposcoConfiguration with NewSalesOrders, SlaSalesOrders and
            // SpecificPartnerOrders already created. That way the dotted fields of a new entry
            // have objects under them rather than null.
            var schema = new List<ISchema>
            {
                new SchemaInput("Environment", FieldType.text, "Environment", "Environment the agent reports."),
                new SchemaInput("Debug", FieldType.checkbox, "Debug", "Write debug lines to the log."),
                new SchemaInput("DeposcoBackgroundServiceRateInSeconds", FieldType.number, "Refresh rate (seconds)", "How often the sales orders are read from Deposco."),
                new SchemaRepeat("DeposcosConfigurations", "Deposco integrations", "One per Deposco tenant.", deposcoConfiguration,
                    new DeposcoConfiguration { NewSalesOrders = new(), SlaSalesOrders = new(), SpecificPartnerOrders = new() })
            };

            // Json.NET writes each element with the properties of its runtime type, so SchemaInput
            // and SchemaRepeat fields both appear although the list is typed as ISchema. No type
            // names are added.
            return JsonConvert.SerializeObject(schema);
        }
    }
}
