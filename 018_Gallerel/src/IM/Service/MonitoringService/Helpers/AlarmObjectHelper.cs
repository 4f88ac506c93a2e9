/*
 * Builds a fixed set of sample monitoring data and wraps it in an AlarmObject whose second view
 * reports a chosen status. Each Get*Alarm method creates two empty lists, has Initialize fill them
 * for one MonitorStatusCode, and passes them with the environment, customer name, version and
 * settings to AlarmConvertModelContractHelper.CreateAlarmObject. Initialize always builds two
 * views, two agents and four resources. The first view and its two resources are OK whatever
 * status is asked for, so only the second view and its two queue resources change. Initialize only
 * appends to the lists it receives and never reassigns them, so callers must pass empty lists to
 * get exactly four resources and two views.
 */
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Plugins.Core.Alarms;
using IM.Service.MonitoringService.Models;
using System.Collections.Generic;

namespace IM.Service.MonitoringService.Helpers
{
    /// <summary>
    /// Main class for generating <see cref="AlarmObject"/>s
    /// </summary>
    public static class AlarmObjectHelper
    {
        /// <summary>
        /// Creates a <see cref="AlarmObject"/> containing error statuses.
        /// </summary>
        public static AlarmObject GetErrorAlarm(string environment, string customerName, string version, ExtendedServiceSettings settings)
        {
            // Fresh empty lists are needed because Initialize adds to them and never clears them.
            var monitorViews = new List<MonitorView>();
            var resources = new List<Resource>();

            // With Error, queue resource 10 becomes Error and resource 11 becomes Warning, each
            // with its own log text.
            Initialize(ref monitorViews, ref resources, MonitorStatusCode.Error);

            // The lists now hold views in the order first, second and resources in the order 1, 2,
            // 10, 11.
            return AlarmConvertModelContractHelper.CreateAlarmObject(monitorViews, resources, environment, customerName, version, settings);
        }

        /// <summary>
        /// Creates a <see cref="AlarmObject"/> containing OK statuses.
        /// </summary>
        internal static AlarmObject GetOkAlarm(string environment, string customerName, string version, ExtendedServiceSettings settings)
        {
            var monitorViews = new List<MonitorView>();
            var resources = new List<Resource>();

            // No status branch in Initialize matches OK, so both queue resources stay OK with
            // empty log texts.
            Initialize(ref monitorViews, ref resources, MonitorStatusCode.OK);

            return AlarmConvertModelContractHelper.CreateAlarmObject(monitorViews, resources, environment, customerName, version, settings);
        }

        /// <summary>
        /// Creates a <see cref="AlarmObject"/> containing source unavailable statuses.
        /// </summary>
        internal static AlarmObject GetSourceErrorAlarm(string environment, string customerName, string version, ExtendedServiceSettings settings)
        {
            var monitorViews = new List<MonitorView>();
            var resources = new List<Resource>();

            // SourceError is the only case besides Error that changes the second queue resource,
            // which also becomes SourceError.
            Initialize(ref monitorViews, ref resources, MonitorStatusCode.SourceError);

            return AlarmConvertModelContractHelper.CreateAlarmObject(monitorViews, resources, environment, customerName, version, settings);
        }

        /// <summary>
        /// Creates a <see cref="AlarmObject"/> containing MonitorAgent unavailable statuses.
        /// </summary>
        internal static AlarmObject GetUnavailableAlarm(string environment, string customerName, string version, ExtendedServiceSettings settings)
        {
            var monitorViews = new List<MonitorView>();
            var resources = new List<Resource>();

            // Only resource 10 gets the Unavailable status and a log text; resource 11 stays OK
            // with an empty log text.
            Initialize(ref monitorViews, ref resources, MonitorStatusCode.Unavailable);

            return AlarmConvertModelContractHelper.CreateAlarmObject(monitorViews, resources, environment, customerName, version, settings);
        }

        /// <summary>
        /// Creates a <see cref="AlarmObject"/> containing warning statuses.
        /// </summary>
        internal static AlarmObject GetWarningAlarm(string environment, string customerName, string version, ExtendedServiceSettings settings)
        {
            var monitorViews = new List<MonitorView>();
            var resources = new List<Resource>();

            // Only resource 10 gets the Warning status and a log text; resource 11 stays OK with
            // an empty log text.
            Initialize(ref monitorViews, ref resources, MonitorStatusCode.Warning);

            return AlarmConvertModelContractHelper.CreateAlarmObject(monitorViews, resources, environment, customerName, version, settings);
        }

        /// <summary>
        /// Initializes a list of all objects used in <see cref="AlarmObject"/>s.
        /// </summary>
        public static void Initialize(ref List<MonitorView> monitorViews, ref List<Resource> resources, MonitorStatusCode statusCode)
        {
            // The first view is hard-coded to OK and does not depend on statusCode.
            var testView = new MonitorView
            {
                MessageViewId = 1,
                StatusCode = MonitorStatusCode.OK,
                Name = "Test View",
                Description = "Simple unit testing view always OK.",
                Integrations = new List<Integration>(),
            };

            // The second view takes the requested status code directly rather than deriving it
            // from its resources.
            var testView2 = new MonitorView
            {
                MessageViewId = 2,
                StatusCode = statusCode,
                Name = "Second View",
                Description = "Simple test view (second).",
                Integrations = new List<Integration>(),
            };

            // Main View
            var role = new Role { Name = "TestRole", RoleId = 100000, Users = new List<User>() { new User() { UserId = 1, Name = "TestUser", MailAddress = "test@vendor.example" } } };

            // Both views hold the same Role instance, so a change to its users shows up in both.
            testView.Roles = new List<Role>() { role };
            testView2.Roles = new List<Role>() { role };

            // Simple List of MonitorAgents
            testView.MonitorAgents = new List<MonitorAgent>();

            // BizTalk View
            var btcList = new List<Category>
            {
                new Category { CategoryId=1, Name = "Send Ports",Description="Send ports category."},
                new Category { CategoryId=2, Name = "Receive Ports",Description="Receive ports category.",WebSite="https://www.vendor.example/product/test/category/receive-ports"},
            };

            // The single application here is shared by both resources of the first view through
            // bta[0].
            var bta = new List<Application>
            {
                new Application { ApplicationId = 1, Name="BizTalk System",Description="Default biztalk application", WebSite="https://www.vendor.example/product/test/application/biztalk-system"}
            };

            // The agent's own Resources list is left empty; only the resources point back to the
            // agent, not the reverse.
            var monitorAgent = new MonitorAgent
            {
                MonitorAgentId = 1,
                Name = "Test Monitoring Agent",
                Description = "Simple Monitoring Agent for testing purposes only.",
                Resources = new List<Resource>(),
                Categories = btcList,
                Applications = bta,
                WebSite = "https://www.vendor.example/"
            };

            // First View resources
            var firstViewResources = new List<Resource>()
            {
                new Resource { ResourceId= 1, Name = "First Resource - Send Port", Category=btcList[0],StatusCode = MonitorStatusCode.OK, LogText = "All OK!" ,Application = bta[0], MonitorAgent = monitorAgent, WebSite = "https://www.vendor.example/product/test/resource/send-port"},
                new Resource { ResourceId= 2, Name = "Second Resource - Receive Port", Category=btcList[1],StatusCode = MonitorStatusCode.OK, LogText = "All OK!" ,Application = bta[0], MonitorAgent = monitorAgent }
            };

            // The first view's resources go into the shared list before the queue resources,
            // fixing the order 1, 2, 10, 11.
            resources.AddRange(firstViewResources);

            // Attach resources and agent to the first view
            testView.Resources = firstViewResources;
            // MonitorAgents was set to an empty list above, so Add works here rather than failing
            // on null.
            testView.MonitorAgents.Add(monitorAgent);

            // The first view is added before the second, so index 0 is always the all-OK view.
            monitorViews.Add(testView);

            // Second View starts from here
            var monitorAgent2 = new MonitorAgent
            {
                MonitorAgentId = 2,
                Name = "MSMQ",
                Description = "Monitoring Agent to monitor MSMQ queues.",
                Server = "TransactionServer2020",
                Environment = "Production",
                Version = "1.0"
            };

            // A single category instance is shared by both queue resources.
            var queueCategory = new Category { CategoryId = 10, Name = "MSMQ Queue", Description = "MSMQ Queues category", WebSite = "https://msdn.microsoft.com/en-us/library/ms711472%28v=vs.85%29.aspx" };
            // Both log texts stay empty unless a status branch below sets them, which is the case
            // for OK.
            var logText = string.Empty;
            var logText2 = string.Empty;

            // The second queue resource stays OK unless statusCode is Error or SourceError.
            var status2 = MonitorStatusCode.OK;

            // Error yields one resource over the error limit and the other only over the warning
            // limit.
            if (statusCode == MonitorStatusCode.Error)
            {
                logText = "Number of messages in the queue exceeds the error limit.";
                logText2 = "Number of messages in the queue exceeds the warning limit, but not the error limit.";

                status2 = MonitorStatusCode.Warning;
            }
            else if (statusCode == MonitorStatusCode.Warning)
            {
                // Warning leaves logText2 and status2 at their defaults, so the second queue
                // resource reports OK.
                logText = "Number of messages in the queue exceeds the warning limit,but not the error limit.";
            }
            else if (statusCode == MonitorStatusCode.Unavailable)
            {
                // Unavailable likewise changes only the first queue resource.
                logText = "Cannot access the Queue, unauthorized";
            }
            else if (statusCode == MonitorStatusCode.SourceError)
            {
                // SourceError is the one case where both queue resources carry the same non-OK
                // status.
                logText = "Monitoring Agent is not available";
                logText2 = "Error in configuration";

                status2 = MonitorStatusCode.SourceError;
            }

            // Resource 10 uses statusCode itself and resource 11 uses status2; both have no
            // application.
            var monitorAgent2Resources = new List<Resource>()
            {
                new Resource { ResourceId= 10, Name = "LogAPI Queue",Description="Queue for Gallerel's LogAPI.", Category=queueCategory,StatusCode = statusCode, LogText=logText, Application = null, MonitorAgent = monitorAgent2 },
                new Resource { ResourceId= 11, Name = "LogAPI Test Queue", Description="",Category=queueCategory,StatusCode = status2, LogText=logText2, Application = null, MonitorAgent = monitorAgent2 }
            };

            // Make sure that there is a list containing all resources for the AlarmObject
            resources.AddRange(monitorAgent2Resources);

            // Attach required items
            testView2.Resources = monitorAgent2Resources;
            // The second view gets a new list holding only the queue agent, unlike the first view,
            // whose list was built before it was filled.
            testView2.MonitorAgents = new List<MonitorAgent>() { monitorAgent2 };

            // Adding the second view last keeps it at index 1 of monitorViews.
            monitorViews.Add(testView2);
        }
    }
}
