/*
 * Builds a fixed set of sample monitoring data and turns it into an alarm object for a requested
 * status. Each Get…Alarm method starts with two empty lists and lets Initialize append two monitor
 * views and four resources to them. It then passes the filled lists, with the environment,
 * customer name, version and settings, to AlarmConvertModelContractHelper.CreateAlarmObject. Only
 * the second view and its two queue resources depend on the requested status; the first view and
 * its two resources are OK whatever is asked for.
 */
namespace Gallerel.Service.MonitoringService.Helpers
{
    using VALRITO.Libraries.Model.Config;
    using VALRITO.Libraries.Plugins.Core.Alarms;
    using Gallerel.Service.MonitoringService.Models;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Holds no state: every call builds fresh objects, so alarms from separate calls share no
    /// views, resources or roles.
    /// </summary>
    public static class AlarmObjectHelper
    {
        /// <summary>
        /// Creates an Alarm object for an error.
        /// </summary>
        /// <param name="environment"></param>
        /// <param name="customerName"></param>
        /// <param name="version"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static AlarmObject GetErrorAlarm(string environment, string customerName, string version, ExtendedServiceSettings settings)
        {
            // The lists must be non-null before Initialize, which only appends to them and never
            // replaces them.
            List<MonitorView> views = new List<MonitorView>();
            List<Resource> resources = new List<Resource>();
            // With ERROR, Initialize gives queue resource 10 ERROR and resource 11 WARNING, while
            // the first view's resources stay OK.
            Initialize(ref views, ref resources, MonitorStatusCode.ERROR);

            // Both lists are handed on as Initialize filled them: the first view then the second,
            // and resources with IDs 1, 2, 10, 11 in that order.
            return AlarmConvertModelContractHelper.CreateAlarmObject(views, resources, environment, customerName, version, settings);
        }

        /// <summary>
        /// Creates an Alarm object for a ok status.
        /// </summary>
        /// <param name="environment"></param>
        /// <param name="customerName"></param>
        /// <param name="version"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        internal static AlarmObject GetOkAlarm(string environment, string customerName, string version, ExtendedServiceSettings settings)
        {
            List<MonitorView> views = new List<MonitorView>();
            List<Resource> resources = new List<Resource>();
            // With OK, both views and all four resources come out OK, and both queue log texts
            // stay empty.
            Initialize(ref views, ref resources, MonitorStatusCode.OK);

            return AlarmConvertModelContractHelper.CreateAlarmObject(views, resources, environment, customerName, version, settings);
        }

        /// <summary>
        /// Creates an Alarm object for a source error.
        /// </summary>
        /// <param name="environment"></param>
        /// <param name="customerName"></param>
        /// <param name="version"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        internal static AlarmObject GetSourceErrorAlarm(string environment, string customerName, string version, ExtendedServiceSettings settings)
        {
            List<MonitorView> views = new List<MonitorView>();
            List<Resource> resources = new List<Resource>();
            // With CONNECTION_ERROR, the second view and both queue resources carry
            // CONNECTION_ERROR. It is the only non-OK status where resource 11 gets the same code
            // as resource 10.
            Initialize(ref views, ref resources, MonitorStatusCode.CONNECTION_ERROR);

            return AlarmConvertModelContractHelper.CreateAlarmObject(views, resources, environment, customerName, version, settings);
        }

        /// <summary>
        /// Creates an Alarm object for unavailable status.
        /// </summary>
        /// <param name="environment"></param>
        /// <param name="customerName"></param>
        /// <param name="version"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        internal static AlarmObject GetUnavailableAlarm(string environment, string customerName, string version, ExtendedServiceSettings settings)
        {
            List<MonitorView> views = new List<MonitorView>();
            List<Resource> resources = new List<Resource>();
            // With UNAVAILABLE, resource 10 gets UNAVAILABLE and a log text, while resource 11
            // stays OK with an empty log text.
            Initialize(ref views, ref resources, MonitorStatusCode.UNAVAILABLE);

            return AlarmConvertModelContractHelper.CreateAlarmObject(views, resources, environment, customerName, version, settings);
        }

        /// <summary>
        /// Creates an Alarm object for a warning.
        /// </summary>
        /// <param name="environment"></param>
        /// <param name="customerName"></param>
        /// <param name="version"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        internal static AlarmObject GetWarningAlarm(string environment, string customerName, string version, ExtendedServiceSettings settings)
        {
            List<MonitorView> views = new List<MonitorView>();
            List<Resource> resources = new List<Resource>();
            // With WARNING, resource 10 gets WARNING and a log text, while resource 11 stays OK
            // with an empty log text.
            Initialize(ref views, ref resources, MonitorStatusCode.WARNING);

            return AlarmConvertModelContractHelper.CreateAlarmObject(views, resources, environment, customerName, version, settings);
        }

        /// <summary>
        /// Iniitializes a new MonitorView object.
        /// </summary>
        /// <param name="monitorViews"></param>
        /// <param name="resources"></param>
        /// <param name="statusCode"></param>
        public static void Initialize(ref List<MonitorView> monitorViews, ref List<Resource> resources, MonitorStatusCode statusCode)
        {
            #region Create MonitorViews

            // The first view is fixed to OK whatever statusCode is passed, and its integration
            // list is created empty.
            MonitorView view = new MonitorView
            {
                MessageViewId = 1,
                StatusCode = MonitorStatusCode.OK,

                Name = "Test View",
                Description = "Simple unit testing view always OK.",
                Integrations = new List<Integration>
                {
                    // Do not use .... it's just a simple view.
                }
            };

            // The second view carries the requested statusCode, so its view-level status always
            // equals that of resource 10.
            var secondView = new MonitorView
            {
                MessageViewId = 2,
                StatusCode = statusCode,

                // View Properties
                Name = "Second View",
                Description = "Simple test view (second).",
                Integrations = new List<Integration>(),
            };

            // One role instance, holding one user, is assigned to both views, so a change made to
            // it through either view shows in the other.
            var testRole = new Role { Name = "TestRole", RoleId = 100000, Users = new List<User> { new User() { UserId = 1, Name = "TestUser", MailAddress = "test@vendor.example" } } };

            view.Roles = new List<Role> { testRole };
            secondView.Roles = new List<Role> { testRole };

            // The list is created here because the agent is added to it only after its resources
            // have been built.
            view.MonitorAgents = new List<MonitorAgent>();

            #endregion

            #region Create MonitorAgents

            // Create Categories/Applications and add resources with statuscode from measure

            var categories = new List<Category>()
            {
                new Category()
                {
                    // Category 1 is used by resource 1 and category 2 by resource 2 through index
                    // lookups below. The same list instance is also set on the first agent.
                    CategoryId = 1,
                    Name = "Send Ports",
                    Description = "Send ports category."
                },
                new Category()
                {
                    CategoryId = 2,
                    Name = "Receive Ports",
                    Description ="Receive ports category."
                    ,WebSite = "https://www.vendor.example/product/test/category/receive-ports"
                }
            };

            var applications = new List<Application>()
            {
                new Application()
                {
                    // The single application is shared by both first-view resources and is also
                    // set on the first agent.
                    ApplicationId = 1,
                    Name = "BizTalk System",
                    Description = "Default biztalk application",
                    WebSite = "https://www.vendor.example/product/test/application/biztalk-system"
                }
            };

            // The agent's own Resources list is created empty and stays empty here; the resources
            // point back to the agent instead.
            MonitorAgent singleMonitor = new MonitorAgent
            {
                MonitorAgentId = 1,

                // MonitorAgent Properties
                Name = "Test Monitoring Agent",
                Description = "Simple Monitoring Agent for testing purposes only.",
                Resources = new List<Resource>(),

                // Category and Applications
                Categories = categories,
                Applications = applications,

                // Integration to Gallerel Monitor App
                WebSite = "https://www.vendor.example/"
            };

            #endregion

            #region Create Resources

            // Both first-view resources are hard-coded OK, so the first view never reflects the
            // requested status.
            List<Resource> res = new List<Resource>()
            {
                new Resource()
                {

                    ResourceId = 1,

                    // Resource Properties
                    Name = "First Resource - Send Port",

                    // Custom Resource properties
                    StatusCode = MonitorStatusCode.OK,
                    LogText = "All OK!",

                    // References to resources that it inherits from
                    MonitorAgent = singleMonitor,
                    Category = categories[0],
                    Application = applications[0],

                    // Resource specific properties
                    WebSite = "https://www.vendor.example/product/test/resource/send-port"
                },
                new Resource()
                {

                    ResourceId = 2,

                    // Resource Properties
                    Name = "Second Resource - Receive Port",

                    // Custom Resource properties
                    StatusCode = MonitorStatusCode.OK,
                    LogText = "All OK!",

                    // References to resources that it inherits from
                    MonitorAgent = singleMonitor,
                    Category = categories[1],
                    Application = applications[0],
                },
            };

            // The caller's list receives the same Resource instances that view.Resources holds, so
            // both see the same objects.
            resources.AddRange(res);

            // Add them to the monitorView.
            view.Resources = res;

            #endregion

            view.MonitorAgents.Add(singleMonitor);

            // The first view is appended before the second. With empty input lists, as every
            // Get…Alarm here passes, index 0 of monitorViews is therefore the all-OK view.
            monitorViews.Add(view);

            #region Create and add MSMQ monitor - OPTIONAL

            // This agent sets no Resources, Categories or Applications. Its resources reference
            // it, and it is reachable only through the second view.
            var singleMsmqMonitor = new MonitorAgent
            {
                MonitorAgentId = 2,

                // MonitorAgent Properties
                Name = "MSMQ",
                Description = "Monitoring Agent to monitor MSMQ queues.",

                // Integration to Gallerel Monitor App
                Server = "TransactionServer2020",
                Environment = "Production",
                Version = "1.0"
            };

            // Create Categories for MSMQ queues

            Category MsmqCategory = new Category()
            {
                CategoryId = 10,
                Name = "MSMQ Queue",
                Description = "MSMQ Queues category",
                WebSite = "https://msdn.microsoft.com/en-us/library/ms711472%28v=vs.85%29.aspx"
            };

            // Create MSMQ resources

            #region Create statuscode based messages

            string warningText = string.Empty, errorText = string.Empty;
            // status2Use is the code for resource 11 and defaults to OK; only ERROR and
            // CONNECTION_ERROR change it. Both texts default to empty, so a branch that sets only
            // warningText leaves resource 11 with an empty log text.
            MonitorStatusCode status2Use = MonitorStatusCode.OK;

            // ERROR is split across the two resources: resource 10 takes ERROR and resource 11 is
            // lowered to WARNING, each with its own log text.
            if (statusCode == MonitorStatusCode.ERROR)
            {
                warningText = "Number of messages in the queue exceeds the error limit.";
                errorText = "Number of messages in the queue exceeds the warning limit, but not the error limit.";
                status2Use = MonitorStatusCode.WARNING;
            }
            else if (statusCode == MonitorStatusCode.WARNING)
            {
                warningText = "Number of messages in the queue exceeds the warning limit,but not the error limit.";
            }
            else if (statusCode == MonitorStatusCode.UNAVAILABLE)
            {
                warningText = "Cannot access the Queue, unauthorized";
            }
            else if (statusCode == MonitorStatusCode.CONNECTION_ERROR)
            {
                // Both texts are set here and resource 11 is raised to CONNECTION_ERROR alongside
                // resource 10. Any status not tested above, including OK, skips every branch and
                // keeps both texts empty.
                warningText = "Monitoring Agent is not available";
                errorText = "Error in configuration";
                status2Use = MonitorStatusCode.CONNECTION_ERROR;
            }

            #endregion

            // Application is null on both queue resources. The auto-healing query-string and
            // action-body builders in this document add no application name in that case.
            List<Resource> MsmqResources = new List<Resource>()
            {
                new Resource()
                {

                    // Resource 10 always carries the requested status itself, with warningText as
                    // its log text.
                    ResourceId = 10,

                    Name = "LogAPI Queue",
                    Description = "Queue for Gallerel's LogAPI.",
                    Category = MsmqCategory,
                    Application = null,
                    LogText = warningText,
                    MonitorAgent = singleMsmqMonitor,
                    StatusCode = statusCode,
                },
                new Resource()
                {

                    ResourceId = 11,

                    Name = "LogAPI Test Queue",
                    Description = "",
                    Category = MsmqCategory,
                    Application = null,
                    LogText = errorText,
                    MonitorAgent = singleMsmqMonitor,
                    StatusCode = status2Use,
                },
            };

            // Appended after IDs 1 and 2, so with empty input lists the resources list ends as 1,
            // 2, 10, 11.
            resources.AddRange(MsmqResources);

            // Like the first view, the second view's Resources is the same list instance whose
            // elements were copied into resources.
            secondView.Resources = MsmqResources;
            secondView.MonitorAgents = new List<MonitorAgent>() { singleMsmqMonitor };

            monitorViews.Add(secondView);

            #endregion
        }
    }
}
