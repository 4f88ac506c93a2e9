/*
 * Runs configured custom-field plugins over a field's stored custom values and replaces them with
 * whatever the plugin returns, for three kinds of context: a search result, a monitor view and a
 * repository item. Each context has the same three-step chain: a list method hands every field to
 * a per-field extension, which passes on only fields whose value type names a plugin GUID, and a
 * private ExtractFromPlugin does the work. That step looks the plugin up in
 * settings.CustomFieldPlugins, converts each stored value and the context object to plugin
 * contract types, calls the plugin once per value and converts the combined output back to model
 * values. Fields are changed in place, so callers see the new values on the same objects they
 * passed in. Only the search-result chain empties a field's values when no suitable plugin is
 * found; the other two leave them as they were.
 */
using VALRITO.Libraries.Model.Log;
using Gallerel.Service.MonitoringService.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VALRITO.Libraries.Model.Config.Interfaces;

namespace Gallerel.Service.MonitoringService.Helpers
{
    /// <summary>
    /// Provides helper methods for converting between model objects and their corresponding custom field contract objects.
    /// </summary>
    public static class CustomFieldConvertModelContractHelper
    {
        #region Search results
        /// <summary>Extracts custom values from plugins.</summary>
        /// <param name="customFields">The custom fields.</param>
        /// <param name="searchResult">The search result.</param>
        /// <param name="settings">The settings.</param>
        /// <returns>A list of custom fields.</returns>
        public static List<VALRITO.Libraries.Model.Config.CustomField> ExtractCustomValuesFromPlugins(List<VALRITO.Libraries.Model.Config.CustomField> customFields, VALRITO.Libraries.Model.Config.SearchResult searchResult, ExtendedServiceSettings settings)
        {
            // ToList takes a snapshot to iterate over, but each field object is changed in place,
            // so the list returned is the very instance passed in, now holding the updated fields.
            // The per-field return value is discarded; that is enough because ExtractFromPlugin
            // returns the same reference it was given. A null or empty list is returned as it
            // came.
            if (customFields != null && customFields.Count > 0)
                customFields.ToList().ForEach(cf => cf.ExtractCustomValuesFromPlugin(searchResult, settings));

            return customFields;
        }

        /// <summary>Extract custom values from plugin.</summary>
        /// <param name="customField"></param>
        /// <param name="searchResult"></param>
        /// <param name="settings"></param>
        /// <returns>An VALRITO.Libraries.Model.Config.CustomField.</returns>
        public static VALRITO.Libraries.Model.Config.CustomField ExtractCustomValuesFromPlugin(this VALRITO.Libraries.Model.Config.CustomField customField, VALRITO.Libraries.Model.Config.SearchResult searchResult, ExtendedServiceSettings settings)
        {
            if (customField != null)
            {
                // Fields whose value type names no plugin are returned untouched; only fields with
                // a PluginGUID are passed on to a plugin.
                if (customField.ValueType.PluginGUID != null)
                {
                    customField = ExtractFromPlugin(customField, searchResult, settings);
                }
            }

            return customField;
        }

        /// <summary>Get custom values from plugin</summary>
        /// <param name="customField">The custom field.</param>
        /// <param name="searchResult">The search result.</param>
        /// <param name="settings">The settings.</param>
        /// <returns></returns>
        static VALRITO.Libraries.Model.Config.CustomField ExtractFromPlugin(VALRITO.Libraries.Model.Config.CustomField customField, VALRITO.Libraries.Model.Config.SearchResult searchResult, ExtendedServiceSettings settings)
        {
            // Any exception thrown in this block is caught below, and the field is returned in
            // whatever state it had reached at that point.
            try
            {
                // Get plugin
                var foundPlugin = settings.CustomFieldPlugins.Where(
                    p =>
                    p.PluginGUID == customField.ValueType.PluginGUID).FirstOrDefault();

                // FirstOrDefault takes the first plugin whose GUID matches, so when two plugins
                // share a GUID the one listed first wins. With no match, control falls through to
                // the line that empties the field's values.
                if (foundPlugin != null)
                {
                    // Only the plugin's immediate base type is compared, so a plugin derived
                    // through some further intermediate class fails this test. The cast in the
                    // loop below needs the plugin to implement the log-view interface; if it does
                    // not, the cast throws and the catch keeps the field's original values.
                    if (foundPlugin.GetType().BaseType == typeof(VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.CustomFieldPluginLogView) ||
                       foundPlugin.GetType().BaseType == typeof(VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.CustomFieldPluginFull))
                    {
                        // Collects the output of every plugin call. One stored value may produce
                        // zero or more values. For example, a field with two stored values for
                        // which the plugin returns three and then none ends up with three values.
                        List<VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.CustomValue> valuesFromPlugin = new List<VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.CustomValue>();

                        // Convert to contract objects
                        foreach (VALRITO.Libraries.Model.Config.CustomValue customValueModel in customField.CustomValues)
                        {
                            // The search result is converted again for each stored value, and the
                            // value type's Settings go to the plugin unchanged. If the field has
                            // no stored values, the plugin is never called and the field ends up
                            // with an empty list.
                            valuesFromPlugin.AddRange(((VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces.ICustomFieldPluginLogView)foundPlugin).ExtractCustomValues(customValueModel.ConvertToContract(), searchResult.ConvertToContract(), customField.ValueType.Settings));
                        }

                        // Convert to Model objects and set new list
                        customField.CustomValues = valuesFromPlugin.ConvertToModel(customField);

                        // Returning here skips the emptying step below, which is meant only for
                        // fields with no suitable plugin.
                        return customField;
                    }
                }

                // Reached when no plugin has the GUID or the plugin's base type is not one of the
                // two accepted, so such a field comes back with no values at all.
                customField.CustomValues = new List<VALRITO.Libraries.Model.Config.CustomValue>();
            }
            catch
            {

            }

            // The new list is assigned only after every plugin call has succeeded. If any call
            // fails partway through, the partial output is dropped and the field keeps its earlier
            // values.
            return customField;
        }

        /// <summary>Gets the assembly directory.</summary>
        /// <value>The get assembly directory.</value>
        static String GetAssemblyDirectory
        {
            // CodeBase gives the assembly location as a URI. UriBuilder exposes its path in
            // escaped form, UnescapeDataString turns sequences such as %20 back into spaces, and
            // GetDirectoryName removes the file name, so a folder named "My%20App" comes back as
            // "My App".
            get
            {
                var codeBase = Assembly.GetExecutingAssembly().CodeBase;

                var uri = new UriBuilder(codeBase);
                var path = Uri.UnescapeDataString(uri.Path);

                return System.IO.Path.GetDirectoryName(path);
            }
        }

        /// <summary>Converts to model objects.</summary>
        /// <param name="customValues">The values.</param>
        /// <returns>A list of VALRITO.Libraries.Model.Config.CustomValues.</returns>
        static List<VALRITO.Libraries.Model.Config.CustomValue> ConvertToModel(this List<VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.CustomValue> customValues, VALRITO.Libraries.Model.Config.CustomField customField)
        {
            // Maps the values one to one and keeps their order, giving every new value the owning
            // field's value type; an empty input gives an empty list.
            var newCustomValues = new List<VALRITO.Libraries.Model.Config.CustomValue>();

            foreach (var cvNode in customValues)
            {
                newCustomValues.Add(cvNode.ConvertToModel(customField));
            }
            return newCustomValues;
        }

        /// <summary>Converts this model object to a corresponding contract custom value object</summary>
        /// <param name="customValue">The custom value.</param>
        /// <returns>An VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.CustomValue.</returns>
        static VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.CustomValue ConvertToContract(this VALRITO.Libraries.Model.Config.CustomValue customValue)
        {
            // Only Value, Description and WebSite reach the plugin. The model's ValueType is not
            // part of the contract and is added again by the reverse conversion.
            return new VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.CustomValue
            {
                Value = customValue.Value,
                Description = customValue.Description,
                WebSite = customValue.WebSite
            };
        }

        /// <summary>Converts the given contract object to corresponding model object.</summary>
        /// <param name="customValue">The custom value.</param>
        /// <param name="customField">The custom field.</param>
        /// <returns>The VALRITO.Libraries.Model.Config.CustomValue.</returns>
        static VALRITO.Libraries.Model.Config.CustomValue ConvertToModel(this VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.CustomValue customValue, VALRITO.Libraries.Model.Config.CustomField customField)
        {
            // ValueType comes from the field and not from the plugin's output, so every value a
            // plugin returns shares the value type of the field it is stored under.
            return new VALRITO.Libraries.Model.Config.CustomValue()
            {
                ValueType = customField.ValueType,
                Value = customValue.Value,
                Description = customValue.Description,
                WebSite = customValue.WebSite
            };
        }

        /// <summary>Converts to contract object</summary>
        /// <param name="searchResult">The search result.</param>
        /// <returns>An VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.EventMessage.</returns>
        static VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.EventMessage ConvertToContract(this VALRITO.Libraries.Model.Config.SearchResult searchResult)
        {
            // A null search result still produces an empty EventMessage, so the plugin always
            // receives an object; Event and SearchFieldValues keep their defaults when the source
            // leaves them null.
            VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.EventMessage eventMessage = new VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.EventMessage();

            if (searchResult != null)
            {
                eventMessage.Context = searchResult.Context;

                if (searchResult.Event != null)
                    eventMessage.Event = searchResult.Event.ConvertToContract();

                if (searchResult.SearchFieldValues != null)
                    eventMessage.SearchFieldValues = searchResult.SearchFieldValues.ConvertToContract();
            }

            return eventMessage;
        }

        /// <summary>Converts to contract object.</summary>
        /// <param name="eventMessage">The event message.</param>
        /// <returns>An VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.Event.</returns>
        static VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.Event ConvertToContract(this VALRITO.Libraries.Model.Log.Event eventMessage)
        {
            // A null event also produces an empty contract Event and not null, matching the
            // handling of a null search result.
            VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.Event myEvent = new VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.Event();

            if (eventMessage != null)
            {
                myEvent.EventId = eventMessage.EventId;

                // UtcDateTime turns the offset time into a UTC DateTime, so 10:00 at +02:00
                // arrives as 08:00 with Kind set to Utc.
                myEvent.LogDateTime = eventMessage.LogDateTime.UtcDateTime;
                myEvent.SequenceNo = eventMessage.SequenceNo;
                myEvent.AgentCategoryId = eventMessage.AgentCategoryId;
                myEvent.EventNumber = eventMessage.EventNumber;
                // A missing message GUID is passed to the plugin as Guid.Empty.
                myEvent.MessageGuid = eventMessage.MessageGuid ?? Guid.Empty;
                myEvent.MessageTypeId = eventMessage.MessageTypeId;
                myEvent.OriginalMessageTypeName = eventMessage.OriginalMessageTypeName;
                // Size is converted to a nullable Int32; a null size stays null.
                myEvent.Size = (Int32?)eventMessage.Size;
                myEvent.LogText = eventMessage.LogText;
                // The processing state is converted by its numeric value, not by name, so the two
                // enums must give the same number to each state for the plugin to see the right
                // one.
                myEvent.ProcessingState = (VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.ProcessingState)eventMessage.ProcessingState;
                myEvent.LogStatusId = eventMessage.LogStatusId;
                myEvent.ReceiptStatusId = eventMessage.ReceiptStatusId;
                myEvent.ServiceInstanceActivityId = eventMessage.ServiceInstanceActivityId;
                myEvent.ServiceInstanceSequenceNo = eventMessage.ServiceInstanceSequenceNo;
                myEvent.ProcessingMachineName = eventMessage.ProcessingMachineName;
                myEvent.ProcessName = eventMessage.ProcessName;
                myEvent.ProcessingModuleName = eventMessage.ProcessingModuleName;
                myEvent.ProcessingModuleType = eventMessage.ProcessingModuleType;
                myEvent.ProcessingTime = eventMessage.ProcessingTime;
                myEvent.ApplicationInterchangeId = eventMessage.ApplicationInterchangeId;
                // A missing local interchange id is passed as Guid.Empty, the same as MessageGuid.
                myEvent.LocalInterchangeId = eventMessage.LocalInterchangeId ?? Guid.Empty;
                myEvent.EndpointUri = eventMessage.EndpointUri;
                myEvent.EndpointName = eventMessage.EndpointName;
                myEvent.EndpointDirection = eventMessage.EndpointDirection;
                myEvent.EndpointId = eventMessage.EndpointId;
            }
            return myEvent;
        }

        /// <summary>Converts to contract object.</summary>
        /// <param name="searchFieldValues">The search field values.</param>
        /// <returns>An IList of VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.SearchFieldValue.</returns>
        static IList<VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.SearchFieldValue> ConvertToContract(this IList<VALRITO.Libraries.Model.Log.SearchFieldValue> searchFieldValues)
        {
            // A null list becomes an empty list. Otherwise each item is copied field by field into
            // a new contract object, in the same order.
            var result = new List<VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.SearchFieldValue>();


            if (searchFieldValues != null)
            {
                foreach (var value in searchFieldValues)
                {
                    var contractSearchFieldValue = new VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.SearchFieldValue();

                    contractSearchFieldValue.Value = value.Value;
                    contractSearchFieldValue.Name = value.Name;
                    contractSearchFieldValue.SearchFieldId = value.SearchFieldId;
                    contractSearchFieldValue.SearchFieldValueId = value.SearchFieldValueId;

                    result.Add(contractSearchFieldValue);
                }
            }

            return result;
        }
        #endregion

        #region Monitor views
        /// <summary>Extracts custom values from plugins.</summary>
        /// <param name="customFields">The custom fields.</param>
        /// <param name="monitorView">The monitor view.</param>
        /// <param name="settings">The settings.</param>
        /// <returns>A list of custom fields.</returns>
        internal static List<VALRITO.Libraries.Model.Config.CustomField> ExtractCustomValuesFromPlugins(List<VALRITO.Libraries.Model.Config.CustomField> customFields, VALRITO.Libraries.Model.Config.MonitorView monitorView, ExtendedServiceSettings settings)
        {
            // Same flow as the search-result overload but with a monitor view as context. Fields
            // are again changed in place, and the same list instance is returned.
            if (customFields != null && customFields.Count > 0)
                customFields.ToList().ForEach(cf => cf.ExtractCustomValuesFromPlugin(monitorView, settings));

            return customFields;
        }

        /// <summary>Extract custom values from plugin.</summary>
        /// <param name="customField"></param>
        /// <param name="monitorView"></param>
        /// <param name="settings"></param>
        /// <returns>An VALRITO.Libraries.Model.Config.CustomField.</returns>
        public static VALRITO.Libraries.Model.Config.CustomField ExtractCustomValuesFromPlugin(this VALRITO.Libraries.Model.Config.CustomField customField, VALRITO.Libraries.Model.Config.MonitorView monitorView, ExtendedServiceSettings settings)
        {
            if (customField != null)
            {
                // As before, only fields whose value type names a plugin are sent on.
                if (customField.ValueType.PluginGUID != null)
                {
                    customField = ExtractFromPlugin(customField, monitorView, settings);
                }
            }

            return customField;
        }

        /// <summary>Get custom values from plugin</summary>
        /// <param name="customField">The custom field.</param>
        /// <param name="monitorView">The monitor view.</param>
        /// <param name="settings">The settings.</param>
        /// <returns></returns>
        static VALRITO.Libraries.Model.Config.CustomField ExtractFromPlugin(VALRITO.Libraries.Model.Config.CustomField customField, VALRITO.Libraries.Model.Config.MonitorView monitorView, ExtendedServiceSettings settings)
        {
            // Any exception is caught below, and the field's values stay as they were.
            try
            {
                // Get plugin
                var foundPlugin = settings.CustomFieldPlugins.Where(
                    p =>
                    p.PluginGUID == customField.ValueType.PluginGUID).FirstOrDefault();

                if (foundPlugin != null)
                {
                    // The monitor-view chain accepts plugins whose immediate base type is the
                    // monitor-view or full plugin class. Unlike the search-result chain, a field
                    // with no matching plugin keeps its stored values and is not emptied.
                    if (foundPlugin.GetType().BaseType == typeof(VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.CustomFieldPluginMonitorView) ||
                       foundPlugin.GetType().BaseType == typeof(VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.CustomFieldPluginFull))
                    {
                        List<VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.CustomValue> valuesFromPlugin = new List<VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.CustomValue>();

                        // Convert to contract objects
                        foreach (VALRITO.Libraries.Model.Config.CustomValue customValueModel in customField.CustomValues)
                        {
                            // The monitor view is converted again for every stored value, and each
                            // call's output is added to the combined list.
                            valuesFromPlugin.AddRange(((VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces.ICustomFieldPluginMonitorView)foundPlugin).ExtractCustomValues(customValueModel.ConvertToContract(), monitorView.ConvertToContract(), customField.ValueType.Settings));
                        }

                        // Convert to Model objects and set new list
                        customField.CustomValues = valuesFromPlugin.ConvertToModel(customField);
                    }
                }
            }
            catch
            {

            }

            // Values are replaced only after every call succeeds, so a failure leaves the field's
            // original values in place.
            return customField;
        }

        /// <summary>Converts to contract object</summary>
        /// <param name="monitorView">The model object to convert.</param>
        /// <returns>An VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.MonitorView.</returns>
        static VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.MonitorView ConvertToContract(this VALRITO.Libraries.Model.Config.MonitorView monitorView)
        {
            VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.MonitorView result = new VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.MonitorView();

            if (monitorView != null)
            {
                // A missing status code falls back to the enum's default, the member whose
                // underlying value is zero.
                var status = monitorView.StatusCode ?? default(VALRITO.Libraries.Model.Config.MonitorStatusCode);

                result.MessageViewId = monitorView.MessageViewId.Value;
                result.Name = monitorView.Name;
                result.Description = monitorView.Description;
                result.WebSite = monitorView.WebSite;
                // The status becomes a lightweight object holding both the number and the member
                // name.
                result.StatusCode = CreateLightMonitorStatusCode(status);

                // Integrations stay unset on the contract when the view has none, which also keeps
                // a null list away from the conversion below.
                if (monitorView.Integrations != null)
                {
                    result.Integrations = monitorView.Integrations.ConvertToContract();
                }
            }

            return result;
        }

        /// <summary>Create a "light" monitor status code object</summary>
        /// <param name="statusCode"></param>
        /// <returns></returns>
        public static VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.MonitorStatusCode CreateLightMonitorStatusCode(VALRITO.Libraries.Model.Config.MonitorStatusCode statusCode)
        {
            VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.MonitorStatusCode result = new VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.MonitorStatusCode();

            // The enum's numeric value is stored alongside its name.
            result.StatusCode = (int)statusCode;
            // Enum.GetName returns null when the number matches no declared member, so Name can be
            // null while StatusCode still holds the number.
            result.Name = Enum.GetName(typeof(VALRITO.Libraries.Model.Config.MonitorStatusCode), statusCode);

            return result;
        }

        /// <summary>Converts to contract object.</summary>
        /// <param name="integrations">The integrations.</param>
        /// <returns>A List of VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.Integration.</returns>
        static List<VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.Integration> ConvertToContract(this IList<VALRITO.Libraries.Model.Config.Integration> integrations)
        {
            // Each integration becomes a new contract object with its id unwrapped from the
            // nullable, and the list order is kept. Callers check for a null list before calling.
            var result = new List<VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.Integration>();

            foreach (var integration in integrations)
            {
                var contractIntegration = new VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.Integration();

                contractIntegration.IntegrationId = integration.IntegrationId.Value;
                contractIntegration.Name = integration.Name;
                contractIntegration.Description = integration.Description;
                contractIntegration.WebSite = integration.WebSite;

                result.Add(contractIntegration);
            }

            return result;
        }
        #endregion

        #region Repository items
        /// <summary>Extracts custom values from plugins.</summary>
        /// <param name="customFields">The custom fields.</param>
        /// <param name="repositoryItem">The repository item.</param>
        /// <param name="settings">The settings.</param>
        /// <returns>A list of custom fields.</returns>
        internal static List<VALRITO.Libraries.Model.Config.CustomField> ExtractCustomValuesFromPlugins(List<VALRITO.Libraries.Model.Config.CustomField> customFields, VALRITO.Libraries.Model.Config.Interfaces.IRepositoryItem repositoryItem, ExtendedServiceSettings settings)
        {
            // Repository-item version of the same flow: the same list instance is returned with
            // its fields changed in place.
            if (customFields != null && customFields.Count > 0)
                customFields.ToList().ForEach(cf => cf.ExtractCustomValuesFromPlugin(repositoryItem, settings));

            return customFields;
        }

        /// <summary>Extract custom values from plugin.</summary>
        /// <param name="customField"></param>
        /// <param name="repositoryItem"></param>
        /// <param name="settings"></param>
        /// <returns>An VALRITO.Libraries.Model.Config.CustomField.</returns>
        public static VALRITO.Libraries.Model.Config.CustomField ExtractCustomValuesFromPlugin(this VALRITO.Libraries.Model.Config.CustomField customField, VALRITO.Libraries.Model.Config.Interfaces.IRepositoryItem repositoryItem, ExtendedServiceSettings settings)
        {
            if (customField != null)
            {
                // Fields without a plugin GUID are returned as they came.
                if (customField.ValueType.PluginGUID != null)
                {
                    customField = ExtractFromPlugin(customField, repositoryItem, settings);
                }
            }

            return customField;
        }

        /// <summary>Get custom values from plugin</summary>
        /// <param name="customField">The custom field.</param>
        /// <param name="repositoryItem">The repository item.</param>
        /// <param name="settings">The settings.</param>
        /// <returns></returns>
        static VALRITO.Libraries.Model.Config.CustomField ExtractFromPlugin(VALRITO.Libraries.Model.Config.CustomField customField, VALRITO.Libraries.Model.Config.Interfaces.IRepositoryItem repositoryItem, ExtendedServiceSettings settings)
        {
            // Exceptions are caught below, and the field's values stay unchanged.
            try
            {
                // Get plugin
                var foundPlugin = settings.CustomFieldPlugins.Where(
                    p =>
                    p.PluginGUID == customField.ValueType.PluginGUID).FirstOrDefault();

                if (foundPlugin != null)
                {
                    // Accepts plugins whose immediate base type is the repository or full plugin
                    // class; as with monitor views, a field with no matching plugin keeps its
                    // values.
                    if (foundPlugin.GetType().BaseType == typeof(VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.CustomFieldPluginRepository) ||
                       foundPlugin.GetType().BaseType == typeof(VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.CustomFieldPluginFull))
                    {
                        List<VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.CustomValue> valuesFromPlugin = new List<VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.CustomValue>();

                        // Convert to contract objects
                        foreach (VALRITO.Libraries.Model.Config.CustomValue customValueModel in customField.CustomValues)
                        {
                            // The repository item is converted again for each stored value before
                            // the plugin is called.
                            valuesFromPlugin.AddRange(((VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces.ICustomFieldPluginRepository)foundPlugin).ExtractCustomValues(customValueModel.ConvertToContract(), repositoryItem.ConvertToContract(), customField.ValueType.Settings));
                        }

                        // Convert to Model objects and set new list
                        customField.CustomValues = valuesFromPlugin.ConvertToModel(customField);
                    }
                }
            }
            catch
            {

            }

            // As in the other chains, the new values are assigned only after all plugin calls have
            // returned.
            return customField;
        }

        /// <summary>Converts to contract object</summary>
        /// <param name="repositoryItem">The model object to convert.</param>
        /// <returns>An VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces.IRepositoryItem.</returns>
        static VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces.IRepositoryItem ConvertToContract(this VALRITO.Libraries.Model.Config.Interfaces.IRepositoryItem repositoryItem)
        {
            // The contract type is chosen by the item's exact runtime type, so subclasses of these
            // five model types do not match any branch. Each branch copies only the item's own id,
            // unwrapped from its nullable.
            VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces.IRepositoryItem repositoryItems = null;

            if (repositoryItem.GetType() == typeof(VALRITO.Libraries.Model.Config.Integration))
            {
                repositoryItems = new VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.Integration();
                ((VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.Integration)repositoryItems).IntegrationId = ((VALRITO.Libraries.Model.Config.Integration)repositoryItem).IntegrationId.Value;
            }
            else if (repositoryItem.GetType() == typeof(VALRITO.Libraries.Model.Config.Service))
            {
                repositoryItems = new VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.Service();
                ((VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.Service)repositoryItems).ServiceId = ((VALRITO.Libraries.Model.Config.Service)repositoryItem).ServiceId.Value;
            }
            else if (repositoryItem.GetType() == typeof(VALRITO.Libraries.Model.Config.MessageType))
            {
                repositoryItems = new VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.MessageType();
                ((VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.MessageType)repositoryItems).MessageTypeId = ((VALRITO.Libraries.Model.Config.MessageType)repositoryItem).MessageTypeId.Value;
            }
            else if (repositoryItem.GetType() == typeof(VALRITO.Libraries.Model.Config.EndPoint))
            {
                repositoryItems = new VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.EndPoint();
                ((VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.EndPoint)repositoryItems).EndPointId = ((VALRITO.Libraries.Model.Config.EndPoint)repositoryItem).EndPointId.Value;
            }
            else if (repositoryItem.GetType() == typeof(VALRITO.Libraries.Model.Config.System))
            {
                repositoryItems = new VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.System();
                ((VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Models.System)repositoryItems).SystemId = ((VALRITO.Libraries.Model.Config.System)repositoryItem).SystemId.Value;
            }

            // These shared members are set after the branches, through the common interface,
            // whichever concrete contract type was created.
            repositoryItems.Name = repositoryItem.Name;
            repositoryItems.Description = repositoryItem.Description;
            repositoryItems.WebSite = repositoryItem.WebSite;
            repositoryItems.ArtifactRenaming = repositoryItem.ArtifactRenaming;

            return repositoryItems;
        }
        #endregion
    }
}
