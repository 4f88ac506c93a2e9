/*
 * Turns a monitoring agent's JSON reply into a config-model MonitorAgent, repairing bad input as
 * it goes, and then works out which categories, applications and resources must be inserted,
 * updated or deleted against a stored MonitorAgent. MapJsonResponseToMonitorAgentModel
 * deserializes the reply and hands it to MapMonitorAgentToModel. That method maps categories and
 * applications first, then resources, and resources may append auto-created categories and
 * applications to those two lists. Each repair (zero id, repeated id, blank or repeated name,
 * unknown reference, duplicate resource) is written as an audit entry through the shared
 * AuditManager. The UpdateExternalSourceWith* and Get*To* methods then compare stored and freshly
 * mapped agents using the comparer types from the config model.
 */
namespace Gallerel.Service.MonitoringService.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using VALRITO.Libraries.Model.Config;
    using VALRITO.Libraries.Model.Config.Comparers;
    using VALRITO.Libraries.Model.Log;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    /// <summary>
    /// Class SourceHelper.
    /// </summary>

    public class SourceHelper
    {
        /// <summary>
        /// Enum LogLevel
        /// </summary>
        public enum LogLevel
        {
            /// <summary>
            /// The debug
            /// </summary>
            DEBUG,

            /// <summary>
            /// The information
            /// </summary>
            INFO,

            /// <summary>
            /// The warning
            /// </summary>
            WARNING,

            /// <summary>
            /// The error
            /// </summary>
            ERROR,

            /// <summary>
            /// The fatal
            /// </summary>
            FATAL
        };

        /// <summary>
        /// Logger created in the constructor with a name that carries the source id; Log writes
        /// through it.
        /// </summary>
        private readonly log4net.ILog _log;

        private readonly int _sourceId;

        private readonly string _currentUser;

        /// <summary>
        /// Held so that Log can read EnableDebugOutput on every call.
        /// </summary>
        private readonly VALRITO.Libraries.Service.Contracts.IServiceSettings _settings;

        /// <summary>
        /// The audit manager
        /// </summary>
        private readonly VALRITO.Libraries.Core.AuditManager auditManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="SourceHelper" /> class.
        /// </summary>
        /// <param name="currentUser">The current user.</param>
        /// <param name="settings">The settings.</param>
        /// <param name="sourceId">The source identifier.</param>
        public SourceHelper(string currentUser, ref VALRITO.Libraries.Service.Contracts.IServiceSettings settings, int sourceId)
        {
            // The logger name embeds the id, so sourceId 42 gives the logger "Sync SourceId
            // (42):".
            this._log = log4net.LogManager.GetLogger(string.Format("Sync SourceId ({0}):", sourceId));
            _currentUser = currentUser;
            _settings = settings;
            this._sourceId = sourceId;
            // The one AuditManager that every repair message in the mapping methods is saved
            // through, built from the settings' connection string and the current user.
            auditManager = new VALRITO.Libraries.Core.AuditManager(settings.ConnectionString, currentUser);
        }

        /// <summary>
        /// Logs the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="level">The level.</param>
        /// <param name="exception">The exception.</param>
        public void Log(string message, SourceHelper.LogLevel level = SourceHelper.LogLevel.DEBUG, Exception exception = null)
        {
            // DEBUG messages are written only when debug output is enabled in settings; every
            // other level is always written.
            switch (level)
            {
                // INFO shares its branch with default, so any LogLevel value outside the five
                // named ones is written at Info.
                case LogLevel.INFO:
                default:
                    this._log.Info(message, exception);
                    break;
                case LogLevel.DEBUG:
                    if (_settings.EnableDebugOutput)
                    {
                        this._log.Debug(message, exception);
                    }

                    break;
                case LogLevel.WARNING:
                    this._log.Warn(message, exception);
                    break;
                case LogLevel.ERROR:
                    this._log.Error(message, exception);
                    break;
                case LogLevel.FATAL:
                    this._log.Fatal(message, exception);
                    break;
            }
        }

        /// <summary>
        /// Maps the json response to monitor agent model.
        /// </summary>
        /// <param name="jsonResult">The json result.</param>
        /// <param name="logAuditHelper">The log audit helper.</param>
        /// <returns>MonitorAgent.</returns>
        public MonitorAgent MapJsonResponseToMonitorAgentModel(MonitorAgent source, string jsonResult, ref VALRITO.Libraries.Utils.Helpers.LogAuditHelper logAuditHelper)
        {
            // The raw reply is deserialized into the data-contract Source, and the same JSON
            // string is passed on because MapMonitorAgentToModel parses it a second time.
            var data = JsonConvert.DeserializeObject<VALRITO.Libraries.Contracts.DataContracts.Source>(jsonResult);

            // Passing the raw JSON lets the next method read a top-level IsSupportingMetrics
            // property that may not be carried in the deserialized Extensions value.
            return this.MapMonitorAgentToModel(source, data, ref logAuditHelper, jsonResult);
        }

        /// <summary>
        /// Maps the monitor agent to model.
        /// </summary>
        /// <param name="dataContractSource">The monitoring result.</param>
        /// <param name="logAuditHelper">The log audit helper.</param>
        /// <returns>MonitorAgent.</returns>
        public MonitorAgent MapMonitorAgentToModel(MonitorAgent source, VALRITO.Libraries.Contracts.DataContracts.Source dataContractSource, ref VALRITO.Libraries.Utils.Helpers.LogAuditHelper logAuditHelper, string jsonResult)
        {
            var monitorAgent = new MonitorAgent();

            // Falls back to the JSON only when no extension flag at all was deserialized; a
            // non-zero Extensions value is used as it is.
            if (dataContractSource.Extensions == 0)
            {
                // Check if the property has been changed to true and if so then use this instead
                JToken jsonProp = JObject.Parse(jsonResult)["IsSupportingMetrics"];
                // The property must be present, be a JSON boolean and be true; a missing property,
                // a string "true" or false all leave Extensions at zero.
                if (jsonProp != null && jsonProp.Type == JTokenType.Boolean && jsonProp.Value<bool>())
                {
                    // Setting the flag here means the HasFlag check further down reports metrics
                    // support for such replies.
                    dataContractSource.Extensions |= VALRITO.Libraries.Contracts.DataContracts.SourceExtensions.IsSupportingMetrics;
                }
            }
            // Categories and applications are mapped before resources because MapResourcesToModel
            // looks up each resource's ids in these lists and appends auto-created entries to
            // them.
            List<VALRITO.Libraries.Model.Config.Category> monitorCategory = this.MapCategoriesToModel(source, dataContractSource, ref logAuditHelper);

            List<VALRITO.Libraries.Model.Config.Application> monitorApplications = this.MapApplicationsToModel(source, dataContractSource, ref logAuditHelper);

            // The lists are passed by ref, so any "Missing Category" or "Missing Application"
            // entry created for an unknown resource id ends up in the lists stored on the agent
            // below.
            monitorAgent.Resources = this.MapResourcesToModel(source, dataContractSource, ref monitorCategory, ref monitorApplications, ref logAuditHelper);

            // Assigned only after resource mapping so that the stored lists include any entries
            // added there.
            monitorAgent.Categories = monitorCategory;

            monitorAgent.Applications = monitorApplications;

            monitorAgent.Environment = dataContractSource.Environment;

            monitorAgent.Server = dataContractSource.Server;

            monitorAgent.Version = dataContractSource.Version;

            monitorAgent.AgentType = dataContractSource.AgentType;

            // Both flags are read from the Extensions value after the JSON fallback above may have
            // changed it.
            monitorAgent.IsSupportingMetrics = dataContractSource.Extensions.HasFlag(VALRITO.Libraries.Contracts.DataContracts.SourceExtensions.IsSupportingMetrics);
            monitorAgent.IsSupportingDynamicValues = dataContractSource.Extensions.HasFlag(VALRITO.Libraries.Contracts.DataContracts.SourceExtensions.IsSupportingDynamicValues);

            // The name comes from the stored agent passed in, not from the reply, and the same
            // object is set as MonitorAgent on each mapped category, application and resource.
            monitorAgent.Name = source.Name;

            return monitorAgent;
        }

        /// <summary>
        /// Maps the categories to model.
        /// </summary>
        /// <param name="dataContractSource">The data contract source.</param>
        /// <param name="logAuditHelper">The log audit helper.</param>
        /// <returns>List&lt;Category&gt;.</returns>
        public List<VALRITO.Libraries.Model.Config.Category> MapCategoriesToModel(MonitorAgent source, VALRITO.Libraries.Contracts.DataContracts.Source eSource, ref VALRITO.Libraries.Utils.Helpers.LogAuditHelper logAuditHelper)
        {
            var categories = new List<VALRITO.Libraries.Model.Config.Category>();

            // A reply without a categories array yields an empty list rather than null, so callers
            // can add to it later.
            if (eSource.Categories == null)
            {
                // Skip if no Categories
                return categories;
            }

            foreach (var eCategory in eSource.Categories)
            {
                // Id 0 is taken as unset: the entry is audited and dropped, and a resource that
                // names it is not matched here. MapResourcesToModel skips lookups for id 0, so
                // such a resource gets no category.
                if (eCategory.CategoryId == 0)
                {
                    // Skip if Categories not have CategoryId set

                    if (eCategory.Name == null)
                    {
                        eCategory.Name = string.Empty;
                    }

                    // The name is set to empty above so that Trim in this message cannot fail on a
                    // null name.
                    var log = "Source '" + source.Name + "' contain error: CategoryId for Category with name '" + eCategory.Name.Trim() + "' must be set to other than 0 (zero) this may cause Resources to miss this Category";
                    this.auditManager.Save(logAuditHelper.CreateLog(log, LogAuditStatus.Error, LogAuditLevel.Debug));
                    continue;
                }

                // Ids must be unique: the first category with an id wins, and every later one with
                // the same id is audited and dropped, whatever its name.
                if (categories.Any(c => c.CategoryId == eCategory.CategoryId))
                {
                    // Skip if the Category exists in list of Categories, CategoryId is Unique
                    if (eCategory.Name == null)
                    {
                        eCategory.Name = string.Empty;
                    }

                    // Finds the already accepted category so the message can say which name holds
                    // the id.
                    var actC = categories.Where(c => c.CategoryId == eCategory.CategoryId).First();
                    var log = string.Format("Source '{0}' contain error: CategoryId '{1}' for Category with name '{2}' is already set to on Category with Name '{3}', this Category will be skipped", source.Name, eCategory.CategoryId, eCategory.Name.Trim(), actC.Name);
                    this.auditManager.Save(logAuditHelper.CreateLog(log, LogAuditStatus.Error, LogAuditLevel.Debug));
                    continue;
                }

                // Tested before trimming, so null, empty and whitespace-only names all get a
                // generated name, for example "Missing Category Name #7" for CategoryId 7.
                if (string.IsNullOrWhiteSpace(eCategory.Name))
                {
                    // Category without Name
                    eCategory.Name = this.CreateNewCategoryName(categories, "Missing Category Name", eCategory.CategoryId);

                    // The incoming description is kept at the end of the new text, so no
                    // information from the agent is lost.
                    eCategory.Description = string.Format("This name is set for Category because Source '{0}' contain error: Category name is not set for CategoryId '{1}' set new name '{2}' for this Category. Original Description '{3}'", source.Name, eCategory.CategoryId, eCategory.Name, eCategory.Description);
                    var log = string.Format("Source '{0}' contain error: Category name is not set for CategoryId '{1}' set new name '{2}' for this Category", source.Name, eCategory.CategoryId, eCategory.Name);
                    this.auditManager.Save(logAuditHelper.CreateLog(log, LogAuditStatus.Error, LogAuditLevel.Debug));
                }

                // Trimmed before the duplicate check, so " CPU " and "cpu" are treated as the same
                // name.
                eCategory.Name = eCategory.Name.Trim();

                // Names are compared case-insensitively against categories accepted so far; on a
                // clash the later category is renamed and still kept.
                if (categories.Any(c => string.Compare(c.Name, eCategory.Name, true) == 0))
                {
                    // Duplicate Name of Category
                    var actC = categories.Where(c => string.Compare(c.Name, eCategory.Name, true) == 0).First();

                    // No id is passed, so the suffix is the first free index: a second "CPU"
                    // becomes "CPU Duplicate #1", and a third becomes "CPU Duplicate #2" once "#1"
                    // is taken.
                    eCategory.Name = this.CreateNewCategoryName(categories, eCategory.Name + " Duplicate");
                    eCategory.Description = string.Format("This name is set for Category because Source '{0}' contain error: Duplicates are not allowed Category name '{1}' is already set on CategoryId '{2}', set new name '{3}' for CategoryId '{4}'. Original Description '{5}'", source.Name, actC.Name, actC.CategoryId, eCategory.Name, eCategory.CategoryId, eCategory.Description);
                    var log = string.Format("Source '{0}' contain error: Duplicates are not allowed Category name '{1}' is already set on CategoryId '{2}', set new name '{3}' for CategoryId '{4}'", source.Name, actC.Name, actC.CategoryId, eCategory.Name, eCategory.CategoryId);
                    this.auditManager.Save(logAuditHelper.CreateLog(log, LogAuditStatus.Error, LogAuditLevel.Debug));
                }

                // The model category takes the repaired name and description, and the stored agent
                // passed in is set as its MonitorAgent.
                var category = new VALRITO.Libraries.Model.Config.Category
                {
                    Name = eCategory.Name,
                    Description = eCategory.Description,
                    MonitorAgent = source,
                    CategoryId = eCategory.CategoryId
                };

                categories.Add(category);
            }

            return categories;
        }

        /// <summary>
        /// Creates the new category name.
        /// </summary>
        /// <param name="categories">The categories.</param>
        /// <param name="name">The name.</param>
        /// <param name="id">The identifier.</param>
        /// <returns>System.String.</returns>
        public string CreateNewCategoryName(List<VALRITO.Libraries.Model.Config.Category> categories, string name, int? id = null)
        {
            // With an id the name is fixed, such as "Missing Category #5", and no uniqueness check
            // is made against the list.
            if (id != null)
            {
                return string.Format("{0} #{1}", name, id.Value);
            }

            // Without an id, indexes are tried from 1 upward until no existing category name
            // matches case-insensitively.
            var index = 1;

            // Each step rebuilds the candidate "name #index" and scans the whole list, so the cost
            // grows with list size times the number of taken indexes.
            while (categories.Any(c => string.Compare(c.Name, string.Format("{0} #{1}", name, index), true) == 0))
            {
                index++;
            }

            return string.Format("{0} #{1}", name, index);
        }

        /// <summary>
        /// Maps the applications to model.
        /// </summary>
        /// <param name="dataContractSource">The data contract source.</param>
        /// <param name="logAuditHelper">The log audit helper.</param>
        /// <returns>List&lt;Application&gt;.</returns>
        public List<VALRITO.Libraries.Model.Config.Application> MapApplicationsToModel(MonitorAgent monitorAgent, VALRITO.Libraries.Contracts.DataContracts.Source eSource, ref VALRITO.Libraries.Utils.Helpers.LogAuditHelper logAuditHelper)
        {
            // Same rules as MapCategoriesToModel: id 0 and repeated ids are dropped, blank names
            // are generated, and clashing names are renamed.
            var monitorApplications = new List<VALRITO.Libraries.Model.Config.Application>();

            // Create all applications
            if (eSource.Applications != null)
            {
                foreach (var eApplication in eSource.Applications)
                {
                    // Application id 0 means unset; the entry is audited and skipped, and
                    // resources cannot be matched to it.
                    if (eApplication.ApplicationId == 0)
                    {
                        if (eApplication.Name == null)
                        {
                            eApplication.Name = string.Empty;
                        }

                        var log = "The response from the Monitoring Agent: '" + monitorAgent.Name + "' contains the error: ApplicationId for Application with name '" + eApplication.Name.Trim() + "' must be set to other than 0 (zero) this may cause Resources to miss this Application";
                        this.auditManager.Save(logAuditHelper.CreateLog(log, LogAuditStatus.Error, LogAuditLevel.Debug));
                        continue;
                    }

                    // The first application with an id is kept, and later ones with that id are
                    // dropped after an audit entry.
                    if (monitorApplications.Any(a => a.ApplicationId == eApplication.ApplicationId))
                    {
                        if (eApplication.Name == null)
                        {
                            eApplication.Name = string.Empty;
                        }

                        var actA = monitorApplications.Where(c => c.ApplicationId == eApplication.ApplicationId).First();
                        var log = string.Format("The response from the Monitoring Agent: '{0}' contain error: ApplicationId '{1}' for Application with name '{2}' is already set to on Application with Name '{3}', this Application will be skipped", monitorAgent.Name, eApplication.ApplicationId, eApplication.Name.Trim(), actA.Name);
                        this.auditManager.Save(logAuditHelper.CreateLog(log, LogAuditStatus.Error, LogAuditLevel.Debug));
                        continue;
                    }

                    // Runs before trimming, so a whitespace-only name becomes "Missing Application
                    // Name #<id>".
                    if (string.IsNullOrWhiteSpace(eApplication.Name))
                    {
                        // Application without Name
                        eApplication.Name = this.CreateNewApplicationName(monitorApplications, "Missing Application Name", eApplication.ApplicationId);
                        eApplication.Description = string.Format("This name is set for Application because the response from the Monitoring Agent: '{0}' contain error: Application name is not set for ApplicationId '{1}', set new name '{2}' for this Application. Original Description '{3}'", monitorAgent.Name, eApplication.ApplicationId, eApplication.Name, eApplication.Description);

                        var log = string.Format("The response from the Monitoring Agent: '{0}' contain error: Application name is not set for ApplicationId '{1}', set new name '{2}' for this Application", monitorAgent.Name, eApplication.ApplicationId, eApplication.Name);
                        this.auditManager.Save(logAuditHelper.CreateLog(log, LogAuditStatus.Error, LogAuditLevel.Debug));
                    }

                    // Trimming before the name check makes names that differ only in surrounding
                    // spaces collide.
                    eApplication.Name = eApplication.Name.Trim();

                    // Case-insensitive name clash with an already accepted application; the
                    // newcomer is renamed, not dropped.
                    if (monitorApplications.Any(c => string.Compare(c.Name, eApplication.Name, true) == 0))
                    {
                        // Duplicate Name of Application
                        var actA = monitorApplications.Where(c => string.Compare(c.Name, eApplication.Name, true) == 0).First();

                        // With no id passed, the suffix counts up, giving for example "Web
                        // Duplicate #1" and then "Web Duplicate #2".
                        eApplication.Name = this.CreateNewApplicationName(monitorApplications, eApplication.Name + " Duplicate");
                        eApplication.Description = string.Format("This name is set for Application because the response from the Monitoring Agent: '{0}' contain error: Duplicates are not allowed Application name '{1}' is already set on ApplicationId '{2}', set new name '{3}' for ApplicationId '{4}'. Original Description '{5}'", monitorAgent.Name, actA.Name, actA.ApplicationId, eApplication.Name, eApplication.ApplicationId, eApplication.Description);
                        var log = string.Format("The response from the Monitoring Agent: '{0}' contain error: Duplicates are not allowed Application name '{1}' is already set on ApplicationId '{2}', set new name '{3}' for ApplicationId '{4}'", monitorAgent.Name, actA.Name, actA.ApplicationId, eApplication.Name, eApplication.ApplicationId);
                        this.auditManager.Save(logAuditHelper.CreateLog(log, LogAuditStatus.Error, LogAuditLevel.Debug));
                    }

                    var monitorApplication = new VALRITO.Libraries.Model.Config.Application
                    {
                        Name = eApplication.Name,
                        Description = eApplication.Description,
                        MonitorAgent = monitorAgent,
                        ApplicationId = eApplication.ApplicationId
                    };

                    monitorApplications.Add(monitorApplication);
                }
            }

            return monitorApplications;
        }

        /// <summary>
        /// Creates the new application name.
        /// </summary>
        /// <param name="applications">The applications.</param>
        /// <param name="name">The name.</param>
        /// <param name="id">The identifier.</param>
        /// <returns>System.String.</returns>
        public string CreateNewApplicationName(IList<VALRITO.Libraries.Model.Config.Application> applications, string name, int? id = null)
        {
            // When an id is given, the result is simply "name #id", as used for placeholders.
            if (id != null)
            {
                return string.Format("{0} #{1}", name, id.Value);
            }

            var index = 1;

            // A null list is allowed here and gives index 1; the category and resource versions
            // scan their list with no such check.
            if (applications != null)
            {
                while (applications.Any(c => string.Compare(c.Name, string.Format("{0} #{1}", name, index), true) == 0))
                {
                    index++;
                }
            }

            return string.Format("{0} #{1}", name, index);
        }

        /// <summary>
        /// Maps the resources to model.
        /// </summary>
        /// <param name="dataContractSource">The data contract source.</param>
        /// <param name="categories">The categories.</param>
        /// <param name="applications">The applications.</param>
        /// <param name="logAuditHelper">The log audit helper.</param>
        /// <returns>List&lt;Resource&gt;.</returns>
        public List<VALRITO.Libraries.Model.Config.Resource> MapResourcesToModel(MonitorAgent source, VALRITO.Libraries.Contracts.DataContracts.Source eSource, ref List<VALRITO.Libraries.Model.Config.Category> categories, ref List<VALRITO.Libraries.Model.Config.Application> applications, ref VALRITO.Libraries.Utils.Helpers.LogAuditHelper logAuditHelper)
        {
            // Only resources that survive the duplicate check below are added here; the comparer
            // checks each new resource against this list.
            var resources = new List<VALRITO.Libraries.Model.Config.Resource>();
            if (eSource.Resources != null)
            {
                // Null entries in the reply are skipped without an audit entry.
                foreach (var er in eSource.Resources.Where(r => r != null))
                {
                    // A nameless resource gets the first free "Missing Resource Name #n" among the
                    // resources accepted so far, for example "#2" if "#1" is already used.
                    if (string.IsNullOrWhiteSpace(er.Name))
                    {
                        er.Name = this.CreateNewResourceName(resources, "Missing Resource Name");
                        er.Description = string.Format("This name is set for Resource because the response from the Monitoring Agent: '{0}' contain error: Resource name is not set for Resource with CategoryId '{1}' and ApplicationId '{2}', set new name '{3}' for this Resource. Original Description '{4}'", source.Name, er.CategoryId, er.ApplicationId, er.Name, er.Description);

                        var log = string.Format("The response from the Monitoring Agent: '{0}' contain error: Resource name is not set for Resource with CategoryId '{1}' and ApplicationId '{2}', set new name '{3}' for this Resource", source.Name, er.CategoryId, er.ApplicationId, er.Name);
                        this.auditManager.Save(logAuditHelper.CreateLog(log, LogAuditStatus.Error, LogAuditLevel.Debug));
                    }

                    VALRITO.Libraries.Model.Config.Category monitorCategory = null;

                    // CategoryId 0 leaves the resource without a category; any other id must
                    // resolve to an entry in the categories list.
                    if (er.CategoryId != 0)
                    {
                        List<VALRITO.Libraries.Model.Config.Category> monitorCategories = null;

                        if (categories != null)
                        {
                            monitorCategories = categories.Where(a => a.CategoryId == er.CategoryId).ToList();
                        }

                        // No category with this id exists (or the list is null or empty), so a
                        // placeholder category is created and appended to the shared list.
                        if (categories == null || categories.Count == 0 || monitorCategories == null || monitorCategories.Count == 0)
                        {
                            // Create new Category
                            if (categories == null)
                            {
                                categories = new List<VALRITO.Libraries.Model.Config.Category>();
                            }

                            // The placeholder name carries the id, so a resource with CategoryId 9
                            // and no matching category creates "Missing Category #9".
                            var newCategory = new VALRITO.Libraries.Model.Config.Category
                            {
                                MonitorAgent = source,
                                CategoryId = er.CategoryId,
                                Name = this.CreateNewCategoryName(categories.ToList(), "Missing Category", er.CategoryId)
                            };

                            newCategory.Description = string.Format("Category Id '{0}' for Resource '{1}' not found. An auto-generated Category '{2}' has been created.", er.CategoryId, er.Name, newCategory.Name);

                            // Appending here means a later resource with the same unknown id finds
                            // this placeholder and does not create a second one.
                            categories.Add(newCategory);

                            var log = string.Format("The response from the Monitoring Agent: '{0}' contains an error: Resource with name '{1}' and CategoryId '{2}' has a CategoryId '{3}' set but there is no Category with CategoryId '{4}'. Create a new Category with name '{5}' for this CategoryId", source.Name, er.Name, er.CategoryId, er.CategoryId, er.CategoryId, newCategory.Name);
                            this.auditManager.Save(logAuditHelper.CreateLog(log, LogAuditStatus.Error, LogAuditLevel.Debug));
                        }

                        // Get the collection of categories to check
                        monitorCategories = categories.Where(a => a.CategoryId == er.CategoryId).ToList();

                        // There is always at least one match at this point, because a placeholder
                        // was added above if none existed.
                        monitorCategory = monitorCategories.First();

                        // More than one match is audited and the first one is used.
                        if (monitorCategories.Count() > 1)
                        {
                            var log = string.Format("The response from the Monitoring Agent: '{0}' contains an error: Resource with name '{1}' and CategoryId '{2}' has a CategoryId '{3}' set but there are multiple categories with CategoryId '{4}'. Set Category with name '{5}' to this Resource", source.Name, er.Name, er.CategoryId, er.CategoryId, er.CategoryId, monitorCategory.Name);
                            this.auditManager.Save(logAuditHelper.CreateLog(log, LogAuditStatus.Error, LogAuditLevel.Debug));
                        }
                    }

                    VALRITO.Libraries.Model.Config.Application monitorApplication = null;
                    // ApplicationId 0 means the resource has no application.
                    if (er.ApplicationId != 0)
                    {
                        List<VALRITO.Libraries.Model.Config.Application> monitorApplications = null;

                        if (applications != null)
                        {
                            monitorApplications = applications.Where(a => a.ApplicationId == er.ApplicationId).ToList();
                        }

                        // An unknown application id leads to a placeholder such as "Missing
                        // Application #4", appended to the shared list so later resources reuse
                        // it.
                        if (applications == null || applications.Count == 0 || monitorApplications == null || monitorApplications.Count == 0)
                        {
                            // Create new Application
                            if (applications == null)
                            {
                                applications = new List<VALRITO.Libraries.Model.Config.Application>();
                            }

                            var newApplication = new VALRITO.Libraries.Model.Config.Application
                            {
                                MonitorAgent = source,
                                ApplicationId = er.ApplicationId,
                                Name = this.CreateNewApplicationName(applications, "Missing Application", er.ApplicationId)
                            };

                            newApplication.Description = string.Format("This is a auto create Application because the response from the Monitoring Agent: '{0}' contain error: Resource with name '{1}' and CategoryId '{2}' have an ApplicationId '{3}' set but there are no Application with ApplicationId '{4}', Create a new Application with name '{5}' for this ApplicationId", source.Name, er.Name, er.CategoryId, er.ApplicationId, er.ApplicationId, newApplication.Name);

                            applications.Add(newApplication);

                            var log = string.Format("The response from the Monitoring Agent: '{0}' contain error: Resource with name '{1}' and CategoryId '{2}' have an ApplicationId '{3}' set but there are no Application with ApplicationId '{4}', Create a new Application with name '{5}' for this ApplicationId", source.Name, er.Name, er.CategoryId, er.ApplicationId, er.ApplicationId, newApplication.Name);
                            this.auditManager.Save(logAuditHelper.CreateLog(log, LogAuditStatus.Error, LogAuditLevel.Debug));
                        }

                        // Queried again after a possible append so the placeholder is included.
                        monitorApplications = applications.Where(a => a.ApplicationId == er.ApplicationId).ToList();

                        // First is safe here, because an entry with this id exists either from the
                        // reply or from the placeholder just added.
                        monitorApplication = monitorApplications.First();

                        if (monitorApplications.Count() > 1)
                        {
                            var log = string.Format("The response from the Monitoring Agent: '{0}' contain error: Resource with name '{1}' and CategoryId '{2}' have an ApplicationId '{3}' set but there are multiple Applications with ApplicationId '{4}', set Application with name '{5}' to this Resource", source.Name, er.Name, er.CategoryId, er.ApplicationId, er.ApplicationId, monitorApplication.Name);
                            this.auditManager.Save(logAuditHelper.CreateLog(log, LogAuditStatus.Error, LogAuditLevel.Debug));
                        }
                    }

                    // Trimmed after the name repair and lookups, so audit texts above show the
                    // untrimmed name while the model and the duplicate check use the trimmed one.
                    er.Name = er.Name.Trim();

                    // Resource_Unique_Comparer decides which resources count as the same; the
                    // delete, insert and update methods use it too.
                    var resourceNameComparer = new Resource_Unique_Comparer();

                    // Links the model resource to the resolved category and application objects,
                    // which are the same instances held in the shared lists.
                    VALRITO.Libraries.Model.Config.Resource resource = new VALRITO.Libraries.Model.Config.Resource
                    {
                        Name = er.Name,
                        Description = er.Description,
                        LogText = er.LogText,
                        StatusCode = er.StatusCode,
                        Category = monitorCategory,
                        Application = monitorApplication,
                        MonitorAgent = source
                    };

                    // Only resources accepted earlier in this reply are searched, so the first
                    // occurrence is the one that stays in the result.
                    var r = resources.FirstOrDefault(x => resourceNameComparer.Equals(x, resource));

                    // On a duplicate, both the kept resource and the new one are audited, and the
                    // kept one is switched to an error.
                    if (r != null)
                    {
                        var log = string.Format("The response from the Monitoring Agent: '{0}' contains error: Resource duplicates are not allowed, Resource info (Name:'{1}', CategoryId:{2}, ApplicationId:{3}, Status Code:{4}, Log Text:'{5}')", source.Name, r.Name, er.CategoryId, er.ApplicationId, r.StatusCode, r.LogText);
                        this.auditManager.Save(logAuditHelper.CreateLog(log, LogAuditStatus.Error, LogAuditLevel.Debug));

                        // The kept resource now reports ERROR with ResourceDuplicates, and its
                        // LogText is replaced by the audit message describing it.
                        r.StatusCode = MonitorStatusCode.ERROR;
                        r.LogText = log;
                        r.ErrorCode = VALRITO.Libraries.Model.Log.MonitorConnectionErrorCode.ResourceDuplicates;

                        var logMduplicate = string.Format("The response from the Monitoring Agent: '{0}' contains error: Resource duplicates are not allowed, Resource info (Name:'{1}', CategoryId:{2}, ApplicationId:{3}, Status Code:{4}, Log Text:'{5}')", source.Name, er.Name, er.CategoryId, er.ApplicationId, er.StatusCode, er.LogText);
                        this.auditManager.Save(logAuditHelper.CreateLog(logMduplicate, LogAuditStatus.Error, LogAuditLevel.Debug));

                        resource.StatusCode = MonitorStatusCode.ERROR;
                        resource.LogText = logMduplicate;
                        resource.ErrorCode = VALRITO.Libraries.Model.Log.MonitorConnectionErrorCode.ResourceDuplicates;

                        // The later duplicate is never added to the result; only the first
                        // occurrence reaches the returned list.
                        continue;
                    }
                    else
                    {
                        resources.Add(resource);
                    }
                }
            }

            return resources;
        }

        /// <summary>
        /// Creates the new resource name.
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <param name="name">The name.</param>
        /// <returns>System.String.</returns>
        public string CreateNewResourceName(List<VALRITO.Libraries.Model.Config.Resource> resource, string name)
        {
            // Indexes start at 1 and rise until no resource name matches case-insensitively; the
            // list must not be null.
            var index = 1;

            // Candidate names are rebuilt as "name #index" on each pass, so with "Missing Resource
            // Name #1" present the result is "#2".
            while (resource.Any(c => string.Compare(c.Name, string.Format("{0} #{1}", name, index), true) == 0))
            {
                index++;
            }

            return string.Format("{0} #{1}", name, index);
        }

        /// <summary>
        /// Updates the external source with categories.
        /// This is to fix any inconsistency between Source and the Categories 
        /// received from Monitoring Agent
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="externalSource">The external source.</param>
        /// <returns>MonitorAgent.</returns>
        /// <exception cref="System.NullReferenceException">source.Categories is null expected a list
        /// or
        /// externalSource.Categories is null expected a list</exception>
        public MonitorAgent UpdateExternalSourceWithCategories(MonitorAgent source, MonitorAgent externalSource)
        {
            // The stopwatch is started, stopped and reset, and its time is not read anywhere in
            // this method.
            var s = new Stopwatch();
            s.Start();

            // Both category lists must be non-null; a null one raises NullReferenceException with
            // a message naming it.
            if (source.Categories == null)
            {
                throw new NullReferenceException("source.Categories is null expected a list");
            }

            if (externalSource.Categories == null)
            {
                throw new NullReferenceException("externalSource.Categories is null expected a list");
            }

            // Collects the stored category objects that replace the external ones.
            var categories = new List<VALRITO.Libraries.Model.Config.Category>();

            // Equality between stored and external categories is whatever
            // CategoryNameMonitorAgentComparer defines; the update and delete methods use the same
            // comparer.
            var nameComparer = new CategoryNameMonitorAgentComparer();

            foreach (var externalCategory in externalSource.Categories)
            {
                // Every external category must have a comparer-equal stored category; otherwise
                // First throws InvalidOperationException.
                var tempCategory = source.Categories.Where(c => nameComparer.Equals(c, externalCategory)).First();

                // Update the Resources
                if (externalSource.Resources != null)
                {
                    // Every external resource whose category equals this external category is
                    // pointed at the stored instance, so the external graph shares category
                    // objects with the stored agent.
                    externalSource.Resources.Where(r => nameComparer.Equals(r.Category, externalCategory)).ToList().ForEach(r =>
                    {
                        // Use the same object but maintain the structure
                        r.Category = tempCategory;
                    });
                }

                // One entry is added per external category, so the new list keeps the external
                // order and count.
                categories.Add(tempCategory);
            }

            // The external agent is changed in place; the returned reference is the same object
            // that was passed in.
            externalSource.Categories = categories;

            s.Stop();
            s.Reset();

            return externalSource;
        }

        /// <summary>
        /// Updates the external source with applications.
        /// This is to fix any inconsistency between Source and the Applications 
        /// received from Monitoring Agent
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="externalSource">The external source.</param>
        /// <returns>MonitorAgent.</returns>
        /// <exception cref="System.NullReferenceException">monitorAgent.Applications is null expected a list
        /// or
        /// externalMonitorAgent.Applications is null expected a list</exception>
        public MonitorAgent UpdateExternalSourceWithApplications(MonitorAgent source, MonitorAgent externalSource)
        {
            // Mirrors UpdateExternalSourceWithCategories for applications, with the same null
            // checks and the same requirement that each external application has a stored match.
            var s = new Stopwatch();
            s.Start();

            // The exception texts here name monitorAgent and externalMonitorAgent instead of the
            // parameter names.
            if (source.Applications == null)
            {
                throw new NullReferenceException("monitorAgent.Applications is null expected a list");
            }

            if (externalSource.Applications == null)
            {
                throw new NullReferenceException("externalMonitorAgent.Applications is null expected a list");
            }

            var applications = new List<VALRITO.Libraries.Model.Config.Application>();

            var nameComparer = new ApplicationNameMonitorAgentComparer();

            foreach (var externalApplication in externalSource.Applications)
            {
                // Throws InvalidOperationException if no stored application is equal under
                // ApplicationNameMonitorAgentComparer.
                var tempApplication = source.Applications.Where(a => nameComparer.Equals(a, externalApplication)).First();

                // Update the Resources
                if (externalSource.Resources != null)
                {
                    // External resources are re-pointed to the stored application object, keeping
                    // the resource structure but sharing instances.
                    externalSource.Resources.Where(r => nameComparer.Equals(r.Application, externalApplication)).ToList().ForEach(r =>
                    {
                        r.Application = tempApplication;
                    });
                }

                applications.Add(tempApplication);
            }

            // Replaces the external application list with stored instances in the same order.
            externalSource.Applications = applications;

            s.Stop();
            s.Reset();

            return externalSource;
        }

        /// <summary>
        /// Gets the categories to delete.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="externalSource">The external source.</param>
        /// <returns>List&lt;Category&gt;.</returns>
        public List<VALRITO.Libraries.Model.Config.Category> GetCategoriesToDelete(MonitorAgent source, MonitorAgent externalSource)
        {
            // Both agents' Categories lists must be non-null here; there is no null check.
            var categories = new List<VALRITO.Libraries.Model.Config.Category>();

            // Except yields distinct stored categories with no comparer-equal external
            // counterpart. Ones already flagged IsDeleted are left out, so a removed category is
            // reported only once.
            foreach (var c in source.Categories.Except(externalSource.Categories, new CategoryNameMonitorAgentComparer()))
            {
                if (!c.IsDeleted)
                {
                    categories.Add(c);
                }
            }

            return categories;
        }

        /// <summary>
        /// Gets the categories to insert.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="externalSource">The external source.</param>
        /// <returns>List&lt;Category&gt;.</returns>
        public List<VALRITO.Libraries.Model.Config.Category> GetCategoriesToInsert(MonitorAgent source, MonitorAgent externalSource)
        {
            var categories = new List<VALRITO.Libraries.Model.Config.Category>();

            // Except yields distinct external categories that have no comparer-equal stored
            // category.
            foreach (var c in externalSource.Categories.Except(source.Categories, new CategoryNameMonitorAgentComparer()))
            {
                // The id is cleared on the external object itself, so the caller receives these
                // categories without an id.
                c.CategoryId = null;
                categories.Add(c);
            }

            return categories;
        }

        /// <summary>
        /// Gets the categories to update.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="externalSource">The external source.</param>
        /// <returns>List&lt;Category&gt;.</returns>
        public List<VALRITO.Libraries.Model.Config.Category> GetCategoriesToUpdate(MonitorAgent source, MonitorAgent externalSource)
        {
            var allCategories = new List<VALRITO.Libraries.Model.Config.Category>();

            var dataComparer = new CategoryDataComparer();

            var nameComparer = new CategoryNameMonitorAgentComparer();

            // Intersect yields each distinct stored category that has a comparer-equal external
            // one.
            foreach (var item in source.Categories.Intersect(externalSource.Categories, nameComparer))
            {
                // Every external category is scanned for matches, so a stored item is added once
                // for each external entry equal to it.
                foreach (var item1 in externalSource.Categories)
                {
                    if (nameComparer.Equals(item, item1))
                    {
                        // An update is reported when the stored item was deleted, even if its data
                        // is unchanged, or when CategoryDataComparer finds a difference. For
                        // example, a deleted "Disk" that reappears is revived with IsDeleted
                        // false.
                        if (item.IsDeleted || !dataComparer.Equals(item, item1))
                        {
                            // Name and description are copied onto the stored object, which is
                            // changed in place and returned.
                            item.Name = item1.Name;
                            item.Description = item1.Description;

                            item.IsDeleted = false;

                            allCategories.Add(item);
                        }
                    }
                }
            }

            return allCategories;
        }

        /// <summary>
        /// Gets the applications to delete.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="externalSource">The external source.</param>
        /// <returns>List&lt;Application&gt;.</returns>
        public List<VALRITO.Libraries.Model.Config.Application> GetApplicationsToDelete(MonitorAgent source, MonitorAgent externalSource)
        {
            var applications = new List<VALRITO.Libraries.Model.Config.Application>();

            // Stored applications missing from the reply are returned unless already flagged
            // deleted; the method does not set IsDeleted itself.
            foreach (var a in source.Applications.Except(externalSource.Applications, new ApplicationNameMonitorAgentComparer()))
            {
                if (!a.IsDeleted)
                {
                    applications.Add(a);
                }
            }

            return applications;
        }

        /// <summary>
        /// Gets the applications to insert.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="externalSource">The external source.</param>
        /// <returns>List&lt;Application&gt;.</returns>
        public List<VALRITO.Libraries.Model.Config.Application> GetApplicationsToInsert(MonitorAgent source, MonitorAgent externalSource)
        {
            var applications = new List<VALRITO.Libraries.Model.Config.Application>();

            // External applications with no comparer-equal stored application are returned as new.
            foreach (var a in externalSource.Applications.Except(source.Applications, new ApplicationNameMonitorAgentComparer()))
            {
                // Clears the id on the external object, which the caller receives in the returned
                // list.
                a.ApplicationId = null;
                applications.Add(a);
            }

            return applications;
        }

        /// <summary>
        /// Gets the applications to update.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="externalSource">The external source.</param>
        /// <returns>List&lt;Application&gt;.</returns>
        public List<VALRITO.Libraries.Model.Config.Application> GetApplicationsToUpdate(MonitorAgent source, MonitorAgent externalSource)
        {
            var allApplications = new List<VALRITO.Libraries.Model.Config.Application>();

            var dataComparer = new ApplicationDataComparer();

            var nameComparer = new ApplicationNameMonitorAgentComparer();

            // Same revive-or-change rule as GetCategoriesToUpdate, using ApplicationDataComparer.
            foreach (var item in source.Applications.Intersect(externalSource.Applications, nameComparer))
            {
                foreach (var item1 in externalSource.Applications)
                {
                    if (nameComparer.Equals(item, item1))
                    {
                        // A deleted stored application is revived and its name and description are
                        // overwritten from the reply.
                        if (item.IsDeleted || !dataComparer.Equals(item, item1))
                        {
                            item.Name = item1.Name;
                            item.Description = item1.Description;

                            item.IsDeleted = false;

                            allApplications.Add(item);
                        }
                    }
                }
            }

            return allApplications;
        }

        /// <summary>
        /// Gets the resources to delete.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="externalSource">The external source.</param>
        /// <returns>List&lt;Resource&gt;.</returns>
        public List<VALRITO.Libraries.Model.Config.Resource> GetResourcesToDelete(MonitorAgent source, MonitorAgent externalSource)
        {
            var resources = new List<VALRITO.Libraries.Model.Config.Resource>();

            // Except is run with Resource_Unique_Comparer, and its results are cast back to
            // Resource. Only stored resources not already flagged deleted are handled.
            foreach (var r in source.Resources.Except(externalSource.Resources, new Resource_Unique_Comparer()).Cast<VALRITO.Libraries.Model.Config.Resource>())
            {
                if (!r.IsDeleted)
                {
                    // The stored resource is marked ERROR with ResourceDeleted and a fixed
                    // LogText, but IsDeleted is left for the caller to set.
                    r.StatusCode = MonitorStatusCode.ERROR;
                    r.LogText = "The Resource is no longer included in the response from the Monitoring Agent and is therefore flagged as deleted.";
                    r.ErrorCode = VALRITO.Libraries.Model.Log.MonitorConnectionErrorCode.ResourceDeleted;
                    resources.Add(r);
                }
            }

            return resources;
        }

        /// <summary>
        /// Gets the resources to insert.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="externalSource">The external source.</param>
        /// <returns>List&lt;Resource&gt;.</returns>
        public List<VALRITO.Libraries.Model.Config.Resource> GetResourcesToInsert(MonitorAgent source, MonitorAgent externalSource)
        {
            var resources = new List<VALRITO.Libraries.Model.Config.Resource>();

            // Resources in the reply with no unique-comparer match among stored resources are
            // treated as new.
            foreach (var r in externalSource.Resources.Except(source.Resources, new Resource_Unique_Comparer()).Cast<VALRITO.Libraries.Model.Config.Resource>())
            {
                // Clears the id on the external resource object itself before it is returned.
                r.ResourceId = null;
                resources.Add(r);
            }

            return resources;
        }

        /// <summary>
        /// Gets the resources to update.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="externalSource">The external source.</param>
        /// <returns>List&lt;Resource&gt;.</returns>
        public List<VALRITO.Libraries.Model.Config.Resource> GetResourcesToUpdate(MonitorAgent source, MonitorAgent externalSource)
        {
            var allResources = new List<VALRITO.Libraries.Model.Config.Resource>();

            var dataComparer = new ResourceDataComparer();

            var nameComparer = new Resource_Unique_Comparer();

            // Stored resources that the unique comparer matches to a reply entry are checked for
            // changes.
            foreach (var item in source.Resources.Intersect(externalSource.Resources, nameComparer).Cast<VALRITO.Libraries.Model.Config.Resource>())
            {
                foreach (var item1 in externalSource.Resources)
                {
                    if (nameComparer.Equals(item, item1))
                    {
                        // A deleted or changed resource takes name, description, log text, status
                        // and error code from the reply and is undeleted in place.
                        if (item.IsDeleted || !dataComparer.Equals(item, item1))
                        {
                            item.Name = item1.Name;
                            item.Description = item1.Description;

                            item.LogText = item1.LogText;
                            item.StatusCode = item1.StatusCode;
                            item.ErrorCode = item1.ErrorCode;

                            item.IsDeleted = false;

                            allResources.Add(item);
                        }
                    }
                }
            }

            return allResources;
        }
    }
}
