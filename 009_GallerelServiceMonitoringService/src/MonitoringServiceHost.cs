/*
 * Hosts the monitoring core as a Windows service. Init builds the service settings from the
 * application configuration and constructs the core from them. OnStart runs Init, and OnStop stops
 * that core. Init is public so the console entry point can start the same host without the service
 * control manager.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.ServiceProcess;
using Gallerel.Service.MonitoringService;
using VALRITO.Libraries.Service;
using VALRITO.Libraries.Service.Models;
using System.Net;


namespace Gallerel.Service.MonitoringServiceHost
{
    /// <summary>
    /// Entry point for the Windows Gallerel Monitoring Service
    /// </summary>
    public class MonitoringServiceHost : SimpleServiceBase
    {
        /// <summary>
        /// Access to core service implementation.
        /// </summary>
        Gallerel.Service.MonitoringService.Core core;

        /// <summary>
        /// Access to Service core settings.
        /// </summary>
        private VALRITO.Libraries.Service.Contracts.IServiceSettings settings;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Creates a new instance of the MonitoringServiceHost.
        /// </summary>
        public MonitoringServiceHost()
            : base("Gallerel Monitoring Service")
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes the service.
        /// </summary>
        public override void Init()
        {
            // This setting applies to the whole process: later connections made through
            // ServicePointManager may negotiate TLS 1.0, 1.1 or 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12; ;

            // The connection string is read by name. If there is no "GallerelConfigDatabase"
            // entry, the indexer returns null and reading ConnectionString throws, so Init fails
            // before the core is built. Both plugin lists start empty.
            settings = new Gallerel.Service.MonitoringService.Models.ExtendedServiceSettings()
            {
                ServiceName = "Gallerel Monitoring Service",
                ConnectionString = ConfigurationManager.ConnectionStrings["GallerelConfigDatabase"].ConnectionString,
                EnableDebugOutput = true,
                DefaultCacheTime = 5,
                AlarmPlugins = new List<VALRITO.Libraries.Plugins.Core.Alarms.Interfaces.IAlarmPluginBase>(),
                CustomFieldPlugins = new List<VALRITO.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces.ICustomFieldPluginBase>()
            };


            // Settings are passed by reference, so the core may replace the object this field
            // refers to.
            core = new Gallerel.Service.MonitoringService.Core(ref settings);
        }

        /// <summary>
        /// Starts the service.
        /// </summary>
        /// <param name="args">Startup arguments.</param>
        protected override void OnStart(string[] args)
        {
            Init();
        }

        /// <summary>
        /// Uses the core that Init created during OnStart, so it depends on OnStart having run
        /// first.
        /// </summary>
        protected override void OnStop()
        {
            core.Stop();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit dispose, not from a finalizer.
            // Base disposal always runs.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Handles component initialization.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
