/*
 * Turns configuration model objects (monitor views, resources, users, integrations, custom fields
 * and metadata) into lightweight contract objects and gathers them into an AlarmObject.
 * CreateAlarmObject is the entry point: for each monitor view it builds a LightMonitorView, then
 * attaches a LightResource for each resource in the full list that the view monitors. The other
 * builders copy fields and call each other for nested objects. Settings is used only when
 * integration custom fields are resolved through CustomFieldConvertModelContractHelper. The class
 * is static and keeps no state between calls.
 */
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Plugins.Core.Alarms;
using VALRITO.Libraries.Plugins.Core.AlarmPlugin.Models;
using VALRITO.Libraries.Plugins.Core.Alarms.Models;
using log4net;
using Gallerel.Service.MonitoringService.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Service.MonitoringService.Helpers
{
    /// <summary>
    /// A Model - DataContract convert helper class.
    /// </summary>
    public static class AlarmConvertModelContractHelper
    {
        /// <summary>
        /// Helper method converting a Model ('config' with interfering Monitor Views) to a runtime DataContract (AlarmObject).
        /// </summary>
        /// <param name="monitorViews">Monitor Views that got a status change.</param>
        /// <param name="resources">COMPLETE list of resources - Source.</param>
        /// <param name="environment">Environment</param>
        /// <param name="customerName">Customer</param>
        /// <param name="version">Version of alarm</param>
        /// <param name="settings">An instance of the ExtendedServiceSettings class.</param>
        public static AlarmObject CreateAlarmObject(List<MonitorView> monitorViews, List<Resource> resources, string environment, string customerName, string version, ExtendedServiceSettings settings)
        {
            var alarm = new AlarmObject();

            // Only monitorViews, resources and version are checked; environment and customerName
            // are copied as given even when null, and settings is passed on to the builders
            // unchecked.
            if (monitorViews == null)
            {
                throw new NullReferenceException(nameof(AlarmObject) + ": 'monitorViews' parameter must not be null!");
            }

            if (resources == null)
            {
                throw new NullReferenceException(nameof(AlarmObject) + ": 'resources' parameter must not be null!");
            }

            if (version == null)
            {
                throw new NullReferenceException(nameof(AlarmObject) + ": 'version' parameter must not be null!");
            }

            // Set info from monitor view
            alarm.MonitorViews = new List<LightMonitorView>();

            // Set common properties
            alarm.Version = version;
            alarm.Environment = environment;
            alarm.Customer = customerName;
            // The timestamp is taken in UTC when the conversion runs, not from any value on the
            // monitor views.
            alarm.Created = System.DateTime.UtcNow;

            /* ATTENTION BEGIN*/
            // Iterate over each monitor view (that probably is changed) and create instances of contracts (light objects).
            // Each monitor view in the AlarmObject includes the changed resources it monitors, with their expected status code.
            // This way, each monitor views can be identified on the Plugin application side.
            foreach (var mv in monitorViews)
            {
                // Each entry in monitorViews must be non-null, because ChangedResources on the
                // result is used directly in the loop below.
                LightMonitorView lightMonitorView = CreateLightMonitorView(mv, settings);

                // We must iterate over all resources 
                foreach (var resource in resources)
                {
                    // Matching is by ResourceId against the view's own Resources. For example, if
                    // the view monitors ids {1, 3} and resources holds {1, 2, 3}, light copies of
                    // 1 and 3 are added in the order of the resources list. A view with a null
                    // Resources list gets no changed resources, and an id that appears twice in
                    // resources is added twice.
                    if (mv.Resources != null && mv.Resources.Any(r => r.ResourceId == resource.ResourceId))
                    {
                        // This resource is monitored by this view, so we must add it!
                        lightMonitorView.ChangedResources.Add(CreateLightResource(resource));
                    }
                }

                // One LightMonitorView is added per input view, in input order, even when no
                // resource matched and ChangedResources stays empty.
                alarm.MonitorViews.Add(lightMonitorView);
            }
            /* ATTENTION END*/

            return alarm;
        }

        /// <summary>
        /// Returns true only when the agent has a non-null Resources list containing an entry with
        /// the same ResourceId; a null list gives false.
        /// </summary>
        private static bool IsResourceInSource(MonitorAgent monitorAgent, Resource resource)
        {
            return monitorAgent.Resources != null && monitorAgent.Resources.Any(r => r.ResourceId == resource.ResourceId);
        }

        /// <summary>
        /// Creates the light monitor view.
        /// </summary>
        /// <param name="monitorView">The monitor view.</param>
        public static LightMonitorView CreateLightMonitorView(MonitorView monitorView, ExtendedServiceSettings settings)
        {
            // A null monitor view gives a null result. The builders below that take a reference
            // behave the same way; CreateLightMonitorStatusCode is the exception.
            LightMonitorView result = null;

            if (monitorView != null)
            {
                // Ids are read through .Value, while the status code falls back to its default
                // when unset. Users come from roles that are not deleted and have at least one
                // user, then are grouped by UserId so each user appears once. For example, role A
                // with users 5 and 7 and role B with user 7 give two light users, 5 and 7, built
                // from the first occurrence of each. Roles is read without a null check.
                result = new LightMonitorView
                {
                    MonitorViewId = monitorView.MessageViewId.Value,
                    Name = monitorView.Name,
                    Description = monitorView.Description,
                    WebSite = monitorView.WebSite,
                    StatusCode = CreateLightMonitorStatusCode(monitorView.StatusCode.GetValueOrDefault()),
                    ChangedResources = new List<LightResource>(),
                    Integrations = monitorView.Integrations != null ? monitorView.Integrations.Select(x => CreateLightIntegration(x, monitorView, settings)).ToList() : new List<LightIntegration>(),
                    NumberOfMonitoredResources = monitorView.Resources != null ? monitorView.Resources.Count : 0,
                    Users = monitorView.Roles.Where(r => r.IsDeleted == false &&
                                                         r.Users != null &&
                                                         r.Users.Count() > 0)
                                                         .SelectMany(r => r.Users)
                                                         .GroupBy(u => u.UserId)
                                                         .Select(g => CreateLightUser(g.FirstOrDefault())).ToList(),
                };
            }

            return result;
        }

        /// <summary>
        /// Creates the light source.
        /// </summary>
        /// <param name="source">The source.</param>
        public static LightSource CreateLightSource(MonitorAgent source)
        {
            LightSource result = null;

            if (source != null)
            {
                // SourceId is taken from MonitorAgentId, so a source's identity is the identity of
                // its monitor agent.
                result = new LightSource()
                {
                    SourceId = source.MonitorAgentId.Value,
                    Name = source.Name,
                    Description = source.Description,
                    Server = source.Server,
                    Environment = source.Environment,
                    Version = source.Version,
                    WebSite = source.WebSite
                };
            }

            return result;
        }

        /// <summary>
        /// Creates the light resource.
        /// </summary>
        /// <param name="resource">The resource.</param>
        public static LightResource CreateLightResource(Resource resource)
        {
            LightResource result = null;

            if (resource != null)
            {
                // StatusCode comes from ExpectedStatusCode, the status the resource is expected to
                // have, not from a current status. Source, Application and Category are null when
                // the resource has none, because those builders return null on null input.
                result = new LightResource
                {
                    ResourceId = resource.ResourceId.Value,
                    Name = resource.Name,
                    Description = resource.Description,
                    WebSite = resource.WebSite,
                    Source = CreateLightSource(resource.MonitorAgent),
                    Application = CreateLightApplication(resource.Application),
                    Category = CreateLightCategory(resource.Category),
                    StatusCode = CreateLightMonitorStatusCode(resource.ExpectedStatusCode),
                    CustomMetaDatas = resource.CustomMetaDatas != null ? resource.CustomMetaDatas.Select(mt => CreateLightCustomMetaData(mt)).ToList() : new List<LightCustomMetaData>(),
                    LogText = resource.LogText
                };
            }

            return result;
        }

        /// <summary>
        /// Creates the light user.
        /// </summary>
        /// <param name="user">The user.</param>
        public static LightUser CreateLightUser(User user)
        {
            LightUser result = null;

            if (user != null)
            {
                // Name is filled from DomainUserName, not from a display name.
                result = new LightUser
                {
                    UserId = user.UserId.Value,
                    Name = user.DomainUserName,
                    Description = user.Description,
                    MailAddress = user.MailAddress
                };
            }

            return result;
        }

        /// <summary>
        /// Creates the light monitor status code.
        /// </summary>
        /// <param name="statusCode">The status code.</param>
        public static LightMonitorStatusCode CreateLightMonitorStatusCode(MonitorStatusCode statusCode)
        {
            // Always returns a new object, even for an unset status. StatusCode holds the enum's
            // numeric value and Name holds its member name. Enum.GetName returns null when the
            // value is not a defined member, so an undefined number yields a null Name with the
            // number kept.
            return new LightMonitorStatusCode
            {
                StatusCode = ((int)statusCode),
                Name = System.Enum.GetName(typeof(MonitorStatusCode), statusCode),
            };
        }

        /// <summary>
        /// Creates the light integration.
        /// </summary>
        /// <param name="integration">The integration.</param>
        /// <param name="monitorView">The monitor view.</param>
        /// <param name="settings">The settings.</param>
        public static LightIntegration CreateLightIntegration(Integration integration, MonitorView monitorView, ExtendedServiceSettings settings)
        {
            LightIntegration result = null;

            if (integration != null)
            {
                // Custom fields are not copied directly: ExtractCustomValuesFromPlugins first
                // resolves them against the monitor view and settings, and each field it returns
                // is then converted. Metadata is copied directly. Null collections become empty
                // lists, so consumers never see a null list here.
                result = new LightIntegration
                {
                    IntegrationId = integration.IntegrationId.Value,
                    Name = integration.Name,
                    Description = integration.Description,
                    WebSite = integration.WebSite,
                    CustomFields = integration.CustomFields != null ? CustomFieldConvertModelContractHelper.ExtractCustomValuesFromPlugins(integration.CustomFields, monitorView, settings).Select(x => CreateLightCustomField(x)).ToList() : new List<LightCustomField>(),
                    CustomMetaDatas = integration.CustomMetaDatas != null ? integration.CustomMetaDatas.Select(x => CreateLightCustomMetaData(x)).ToList() : new List<LightCustomMetaData>()
                };
            }

            return result;
        }

        /// <summary>
        /// Creates the light application.
        /// </summary>
        /// <param name="application">The application.</param>
        public static LightApplication CreateLightApplication(Application application)
        {
            LightApplication result = null;

            if (application != null)
            {
                result = new LightApplication()
                {
                    ApplicationId = application.ApplicationId.Value,
                    Name = application.Name,
                    Description = application.Description,
                    WebSite = application.WebSite
                };
            }

            return result;
        }

        /// <summary>
        /// Creates the light category.
        /// </summary>
        /// <param name="category">The category.</param>
        public static LightCategory CreateLightCategory(Category category)
        {
            LightCategory result = null;

            if (category != null)
            {
                result = new LightCategory()
                {
                    CategoryId = category.CategoryId.Value,
                    Name = category.Name,
                    Description = category.Description,
                    WebSite = category.WebSite
                };
            }

            return result;
        }

        /// <summary>
        /// Creates the light custom field.
        /// </summary>
        /// <param name="customField">The custom field.</param>
        public static LightCustomField CreateLightCustomField(CustomField customField)
        {
            LightCustomField result = null;

            if (customField != null)
            {
                // ValueType goes through CreateLightCustomFieldType, which returns null when the
                // field has no type.
                result = new LightCustomField
                {
                    CustomFieldId = customField.CustomFieldId.Value,
                    Name = customField.Name,
                    Description = customField.Description,
                    WebSite = customField.WebSite,
                    ValueType = CreateLightCustomFieldType(customField.ValueType),
                    CustomValues = customField.CustomValues != null ? customField.CustomValues.Select(x => CreateLightCustomValue(x)).ToList() : new List<LightCustomValue>()
                };
            }

            return result;
        }

        /// <summary>
        /// Creates the light custom meta data.
        /// </summary>
        /// <param name="customMetaData">The custom meta data.</param>
        private static LightCustomMetaData CreateLightCustomMetaData(CustomMetaData customMetaData)
        {
            LightCustomMetaData result = null;

            if (customMetaData != null)
            {
                // The cast carries DataType's numeric value across to LightCustomMetaDataType, so
                // both types must keep the same numbering for the mapping to hold.
                result = new LightCustomMetaData()
                {
                    CustomMetaDataId = customMetaData.CustomMetaDataId.Value,
                    Name = customMetaData.Name,
                    Description = customMetaData.Description,
                    WebSite = customMetaData.WebSite,
                    DataType = (LightCustomMetaDataType)customMetaData.DataType,
                    CustomValues = customMetaData.CustomValues != null ? customMetaData.CustomValues.Select(x => CreateLightCustomValue(x)).ToList() : new List<LightCustomValue>()
                };
            }

            return result;
        }

        /// <summary>
        /// Creates the light custom field type.
        /// </summary>
        /// <param name="customFieldType">Type of the custom field.</param>
        public static LightCustomFieldType CreateLightCustomFieldType(CustomFieldType customFieldType)
        {
            // Used both for a custom field's ValueType and for a custom value's ValueType, so both
            // kinds of type map to the same contract shape.
            LightCustomFieldType result = null;

            if (customFieldType != null)
            {
                result = new LightCustomFieldType()
                {
                    CustomFieldTypeId = customFieldType.CustomFieldTypeId.Value,
                    Name = customFieldType.Name,
                    Description = customFieldType.Description,
                    WebSite = customFieldType.WebSite
                };
            }

            return result;
        }

        /// <summary>
        /// Creates the light custom value.
        /// </summary>
        /// <param name="customValue">The custom value.</param>
        public static LightCustomValue CreateLightCustomValue(CustomValue customValue)
        {
            LightCustomValue result = null;

            if (customValue != null)
            {
                // Unlike the other ids, a missing CustomValueId becomes the default value 0
                // instead of being read through .Value. A null ValueType stays null.
                result = new LightCustomValue
                {
                    CustomValueId = customValue.CustomValueId.GetValueOrDefault(),
                    Value = customValue.Value,
                    Description = customValue.Description,
                    WebSite = customValue.WebSite,
                    ValueType = customValue.ValueType != null ? CreateLightCustomFieldType(customValue.ValueType) : null
                };
            }

            return result;
        }
    }
}
