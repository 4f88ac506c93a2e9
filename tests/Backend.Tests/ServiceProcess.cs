using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// The work item controller is one per process and every work item constructed anywhere joins it
    /// (a service's Core fills it and its Stop stops all), so the tests that touch it run while no
    /// other test runs.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class WorkItemControllerCollection
    {
        public const string Name = "WorkItemController";
    }

    /// <summary>What a service's process has and the tests' domain lacks, given to the domain before a service's Core starts in it.</summary>
    public static class ServiceProcess
    {
        /// <summary>
        /// An entry assembly: the Logging Service finds its files (the log database package, the
        /// plug-in folder) beside it, its exe; TestDomainEntry.exe, run in the domain from the tests'
        /// output folder, becomes it. And the domain's own configuration file, from which each service's
        /// WebServiceHost takes its endpoint: under Mono the first use of System.Web's HttpUtility in a
        /// process (a relay token of the configuration backup does so) puts the web configuration in
        /// its place, which has no services; a service's process opens its host before any such call.
        /// </summary>
        public static void Prepare()
        {
            if (Assembly.GetEntryAssembly() == null) AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestDomainEntry.exe"));

            var system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
            if (system?.GetValue(null)?.GetType().Name == "HttpConfigurationSystem")
                system.SetValue(null, Activator.CreateInstance(typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem"), true));
        }
    }
}
