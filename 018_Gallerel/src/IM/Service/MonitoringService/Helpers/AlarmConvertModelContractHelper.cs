/*
 * Converts configuration model objects (monitor views, resources, agents, users, integrations,
 * custom fields and values) into light alarm contract objects. CreateAlarmObject is the entry
 * point: for each monitor view it calls CreateLightMonitorView, which builds the view's
 * integrations, users and status, and then attaches a light resource for every supplied resource
 * that the view references. Integration custom fields are first passed through
 * CustomFieldConvertModelContractHelper.ExtractCustomValuesFromPlugins, and its result is what
 * gets converted. Each builder that takes an object returns null when given null, and otherwise
 * copies fields. Ids are read with .Value, which throws InvalidOperationException when the
 * nullable id is empty. The class is static and holds no state, so calls need no particular order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALRITO.Libraries.Plugins.Core.Alarms;
using VALRITO.Libraries.Model.Config;
using System.ServiceModel.Web;
// Namespace for specific Enums and other classes/interfaces.
using VALRITO.Libraries.Plugins.Core.AlarmPlugin.Models;
using IM.Service.MonitoringService.Models;
using VALRITO.Libraries.Plugins.Core.Alarms.Models;

namespace IM.Service.MonitoringService.Helpers
{
    public static class AlarmConvertModelContractHelper
    {
        /// <summary>
        /// Create AlarmObject
        /// </summary>
        public static AlarmObject CreateAlarmObject(List<MonitorView> monitorViews, List<VALRITO.Libraries.Model.Config.Resource> resources, string environment, string customerName, string version, ExtendedServiceSettings settings)
        {
            var alarmObject = new AlarmObject();

            // Only monitorViews, resources and version are checked; environment and customerName
            // are copied as given, even when null, and settings is passed on to the plugin
            // extraction without a check here.
            if (monitorViews == null)
            {
                throw new NullReferenceException("AlarmObject: 'monitorViews' parameter must not be null!");
            }

            if (resources == null)
            {
                throw new NullReferenceException("AlarmObject: 'resources' parameter must not be null!");
            }

            if (version == null)
            {
                throw new NullReferenceException("AlarmObject: 'version' parameter must not be null!");
            }

            alarmObject.MonitorViews = new List<LightMonitorView>();
            alarmObject.Version = version;
            alarmObject.Environment = environment;
            alarmObject.Customer = customerName;
            // The creation time is the current UTC time when the object is built, not a value
            // taken from the inputs.
            alarmObject.Created = DateTime.UtcNow;

            foreach (MonitorView monitorView in monitorViews)
            {
                // Create Light MonitorView object.
                var lightMonitorView = CreateLightMonitorView(monitorView,settings);

                // Resources are matched to the view by ResourceId, in the order of the resources
                // list. Example: the view references ids 1 and 3 and resources holds 1, 2, 3, so
                // ChangedResources gets 1 then 3. A resource listed twice is added twice.
                foreach (var resource in resources)
                {
                    // A view with a null Resources list gets no changed resources, but it is still
                    // added to the result.
                    if (monitorView.Resources != null && monitorView.Resources.Any(r => r.ResourceId == resource.ResourceId))
                    {
                        lightMonitorView.ChangedResources.Add(CreateLightResource(resource));
                    }
                }

                alarmObject.MonitorViews.Add(lightMonitorView);
            }
            return alarmObject;
        }

        private static bool IsResourceInSource(MonitorAgent monitorAgent, VALRITO.Libraries.Model.Config.Resource resource)
        {
            // Applies the same ResourceId match used in CreateAlarmObject, but against an agent's
            // resource list. A null list gives false.
            return monitorAgent.Resources != null && monitorAgent.Resources.Any(r => r.ResourceId == resource.ResourceId);
        }

        /// <summary>
        /// Create Light MonitorView object.
        /// </summary>
        public static LightMonitorView CreateLightMonitorView(MonitorView monitorView, ExtendedServiceSettings settings)
        {
            // A null monitorView yields null rather than an exception.
            LightMonitorView lightMonitorView = null;
            if (monitorView != null)
            {
               // A view with no status code is reported as OK.
               var monitorViewStatusCode = monitorView.StatusCode.HasValue ? monitorView.StatusCode.Value : MonitorStatusCode.OK;
                
                // The view id comes from MessageViewId.Value and throws if that is empty. Users,
                // ChangedResources and Integrations start as empty lists, so callers can add to
                // them directly; CreateAlarmObject relies on this for ChangedResources.
                lightMonitorView = new LightMonitorView()
                {
                    MonitorViewId = monitorView.MessageViewId.Value,
                    Name = monitorView.Name,
                    Description = monitorView.Description,
                    WebSite = monitorView.WebSite,
                    StatusCode = CreateLightMonitorStatusCode(monitorViewStatusCode),
                    
                    Users = new List<LightUser>(),
                    NumberOfMonitoredResources = 0,
                    ChangedResources = new List<LightResource>(),
                    Integrations = new List<LightIntegration>()
                };

                // Counts every resource on the view, not only those placed in ChangedResources by
                // CreateAlarmObject. A null or empty list leaves the count at 0.
                if (monitorView.Resources != null && monitorView.Resources.Count > 0)
                {
                    // Add number of Actual Resources
                    lightMonitorView.NumberOfMonitoredResources += monitorView.Resources.Count;
                }

                // ------------------
                // Fix Integrations (Custom Values from Plugins, both ExecuteOnMessage and ExecuteOnRead
                // ------------------
                if (monitorView.Integrations != null)
                {
                    foreach (Integration integration in monitorView.Integrations)
                    {
                        // The view and settings are passed with each integration so the plugin
                        // extraction in CreateLightIntegration can use them. A null integration
                        // entry adds a null item.
                        lightMonitorView.Integrations.Add(CreateLightIntegration(integration, monitorView, settings));
                    }
                }
                // ------------------

                foreach (var role in monitorView.Roles.Where(r => !r.IsDeleted))
                {
                    // Users are collected from every non-deleted role, skipping deleted users. A
                    // user in two such roles is added twice, because nothing removes duplicates.
                    foreach (var user in role.Users.Where(u => !u.IsDeleted))
                    {
                        lightMonitorView.Users.Add(CreateLightUser(user));
                    }
                }
            }

            return lightMonitorView;
        }

        /// <summary>
        /// Create Light MonitorAgent / Source object.
        /// </summary>
        public static LightSource CreateLightSource(MonitorAgent source)
        {
            LightSource lightSource = null;
            if (source != null)
            {
                // SourceId is read from MonitorAgentId.Value; the other fields are copied
                // unchanged.
                lightSource = new LightSource()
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
            return lightSource;
        }

        /// <summary>
        /// Create Light Resource object.
        /// </summary>
        public static LightResource CreateLightResource(Resource resource)
        {
            LightResource lightResource = null;
            if (resource != null)
            {
                // Source, Application and Category come from builders that return null for null
                // input, so a resource without an agent, application or category gets null there.
                // StatusCode is built from the resource's ExpectedStatusCode.
                lightResource = new LightResource()
                {
                    ResourceId = resource.ResourceId.Value,
                    Name = resource.Name,
                    Description = resource.Description,
                    WebSite = resource.WebSite,
                    Source = CreateLightSource(resource.MonitorAgent),
                    Application = CreateLightApplication(resource.Application),
                    Category = CreateLightCategory(resource.Category),
                    StatusCode = CreateLightMonitorStatusCode(resource.ExpectedStatusCode),
                    LogText = resource.LogText
                };
            }
            return lightResource;
        }

        /// <summary>
        /// Create Light User object.
        /// </summary>
        public static LightUser CreateLightUser(User user)
        {
            LightUser lightUser = null;
            if (user != null)
            {
                // Name is filled from DomainUserName, not from a display name.
                lightUser = new LightUser()
                {
                    UserId = user.UserId.Value,
                    Name = user.DomainUserName,
                    Description = user.Description,
                    MailAddress = user.MailAddress
                };
            }
            return lightUser;
        }

        /// <summary>
        /// Create Light MonitorStatusCode object.
        /// </summary>
        public static LightMonitorStatusCode CreateLightMonitorStatusCode(MonitorStatusCode statusCode)
        {
            // StatusCode holds the enum's underlying integer and Name holds its member name.
            // Enum.GetName returns null for a value that matches no defined member.
            return new LightMonitorStatusCode() { StatusCode = (int)statusCode, Name = Enum.GetName(typeof(MonitorStatusCode), statusCode) };
        }

        /// <summary>
        /// Create Light Integration object.
        /// </summary>
        public static LightIntegration CreateLightIntegration(Integration integration, MonitorView monitorView, ExtendedServiceSettings settings)
        {
            LightIntegration lightIntegration = null;

            if (integration != null)
            {
                // Both lists start empty, so a null CustomFields or CustomMetaDatas on the
                // integration gives an empty list, not null.
                lightIntegration = new LightIntegration()
                {
                    IntegrationId = integration.IntegrationId.Value,
                    Name = integration.Name,
                    Description = integration.Description,
                    WebSite = integration.WebSite,
                    CustomFields = new List<LightCustomField>(),
                    CustomMetaDatas = new List<LightCustomMetaData>()
                };

                // Re-read ALL Custom Values from Plugin (MANDATORY in ExecuteOnChange) to get fresh Custom Values from CustomFields
                // Get CustomValues from Custom IntegrationLogic DLL (Plugin).
                if (integration.CustomFields != null)
                {
                    // The light integration receives the fields returned by the plugin extraction,
                    // not integration.CustomFields themselves, so the values reflect what the
                    // plugins supply for this view and settings.
                    var preSettings = CustomFieldConvertModelContractHelper.ExtractCustomValuesFromPlugins(integration.CustomFields, monitorView, settings);
                    foreach (var customField in preSettings)
                    {
                        lightIntegration.CustomFields.Add(CreateLightCustomField(customField));
                    }
                }

                if (integration.CustomMetaDatas != null)
                {
                    // Metadata is copied straight from the integration and does not go through the
                    // plugin step used for custom fields.
                    foreach (var customMetaData in integration.CustomMetaDatas)
                    {
                        lightIntegration.CustomMetaDatas.Add(CreateLightCustomMetaData(customMetaData));
                    }
                }
            }
            return lightIntegration;
        }

        /// <summary>
        /// Create Light Application object.
        /// </summary>
        public static LightApplication CreateLightApplication(Application application)
        {
            LightApplication lightApplication = null;
            if (application != null)
            {
                lightApplication = new LightApplication()
                {
                    ApplicationId = application.ApplicationId.Value,
                    Name = application.Name,
                    Description = application.Description,
                    WebSite = application.WebSite
                };
            }
            return lightApplication;
        }

        /// <summary>
        /// Create Light Category object.
        /// </summary>
        public static LightCategory CreateLightCategory(Category category)
        {
            LightCategory lightCategory = null;
            if (category != null)
            {
                lightCategory = new LightCategory()
                {
                    CategoryId = category.CategoryId.Value,
                    Name = category.Name,
                    Description = category.Description,
                    WebSite = category.WebSite
                };
            }
            return lightCategory;
        }

        /// <summary>
        /// Create Light CustomField object.
        /// </summary>
        public static LightCustomField CreateLightCustomField(CustomField customField)
        {
            LightCustomField lightCustomField = null;
            if (customField != null)
            {
                // ValueType is null when the field has no type, because CreateLightCustomFieldType
                // returns null for null. CustomValues starts empty and stays empty when the source
                // list is null.
                lightCustomField = new LightCustomField()
                {
                    CustomFieldId = customField.CustomFieldId.Value,
                    Name = customField.Name,
                    Description = customField.Description,
                    WebSite = customField.WebSite,
                    CustomValues = new List<VALRITO.Libraries.Plugins.Core.Alarms.LightCustomValue>(),
                    ValueType = CreateLightCustomFieldType(customField.ValueType)
                };

                if (customField.CustomValues != null)
                {
                    foreach (var customValue in customField.CustomValues)
                    {
                        lightCustomField.CustomValues.Add(CreateLightCustomValue(customValue));
                    }
                }
            }
            return lightCustomField;
        }
        
        /// <summary>
        /// Create Light CustomMetaData object.
        /// </summary>
        static private VALRITO.Libraries.Plugins.Core.Alarms.Models.LightCustomMetaData CreateLightCustomMetaData(CustomMetaData customMetaData)
        {
            VALRITO.Libraries.Plugins.Core.Alarms.Models.LightCustomMetaData lightCustomMetaData = null;
            if (customMetaData != null)
            {
                lightCustomMetaData = new VALRITO.Libraries.Plugins.Core.Alarms.Models.LightCustomMetaData()
                {
                    CustomMetaDataId = customMetaData.CustomMetaDataId.Value,
                    Name = customMetaData.Name,
                    Description = customMetaData.Description,
                    WebSite = customMetaData.WebSite,
                    CustomValues = new List<VALRITO.Libraries.Plugins.Core.Alarms.LightCustomValue>(),
                    DataType = customMetaData.DataType
                };

                if (customMetaData.CustomValues != null)
                {
                    foreach (var customValue in customMetaData.CustomValues)
                    {
                        lightCustomMetaData.CustomValues.Add(CreateLightCustomValue(customValue));
                    }
                }
            }
            return lightCustomMetaData;
        }

        /// <summary>
        /// Create Light CustomFieldType object.
        /// </summary>
        public static LightCustomFieldType CreateLightCustomFieldType(CustomFieldType customFieldType)
        {
            LightCustomFieldType lightCustomFieldType = null;
            // A null type yields null, which callers store as a missing ValueType.
            if (customFieldType != null)
            {
                lightCustomFieldType = new LightCustomFieldType()
                {
                    CustomFieldTypeId = customFieldType.CustomFieldTypeId.Value,
                    Name = customFieldType.Name,
                    Description = customFieldType.Description,
                    WebSite = customFieldType.WebSite
                };
            }
            return lightCustomFieldType;
        }

        /// <summary>
        /// Create Light CustomValue object.
        /// </summary>
        public static LightCustomValue CreateLightCustomValue(CustomValue customValue)
        {
            LightCustomValue lightCustomValue = null;
            if (customValue != null)
            {
                lightCustomValue = new LightCustomValue();

                // Unlike the other builders, a missing id does not throw; the light value keeps
                // its default CustomValueId.
                if (customValue.CustomValueId.HasValue)
                {
                    lightCustomValue.CustomValueId = customValue.CustomValueId.Value;
                }

                lightCustomValue.Value = customValue.Value;
                lightCustomValue.Description = customValue.Description;
                lightCustomValue.WebSite = customValue.WebSite;

                // ValueType is set only when present, so a value without a type keeps the
                // property's default.
                if (customValue.ValueType != null)
                {
                    lightCustomValue.ValueType = CreateLightCustomFieldType(customValue.ValueType);
                }
            }
            return lightCustomValue;
        }
    }
}
