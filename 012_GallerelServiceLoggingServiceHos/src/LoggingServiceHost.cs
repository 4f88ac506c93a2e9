using Gallerel.Service.LoggingService;
using Gallerel.Service.LoggingService.Models;

using System;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Net;

using CsvHelper.Configuration;

using VALRITO.Libraries.Service;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Service.Models;

namespace Gallerel.Service.LoggingServiceHost
{
	/// <summary>
	/// Class LoggingServiceHost
	/// </summary>
	/// <seealso cref="VALRITO.Libraries.Service.SimpleServiceBase" />
	public class LoggingServiceHost : SimpleServiceBase
	{
		#region Private variables

		private IContainer components = null;
		private Core _core;
		private LoggingService.BizTalk.Core _bizTalkCore;
		private IServiceSettings settings;

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="LoggingServiceHost"/> class.
		/// </summary>
		public LoggingServiceHost() : base("Gallerel Logging Service")
		{
			InitializeComponent();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Does the initialize work.
		/// </summary>
		public override void Init()
		{
			// Process-wide: lets the operating system choose the TLS versions for every later
			// ServicePointManager connection, so it is set before either engine is created.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;

			#region Setup Extended Service Settings

			// Throws NullReferenceException when no connection string with this name is
			// configured.
			string connectionString = ConfigurationManager.ConnectionStrings["GallerelConfigDatabase"].ConnectionString;

			string saLoginName = String.Empty;
			string saPassword = String.Empty;

			// Only parts whose key contains "User ID" or "Password" are read; the value kept is
			// the trimmed text after the last '=' for the login and after the first '=' for the
			// password. Parts matching neither leave both values empty.
			foreach (var item in connectionString.Split(';'))
			{
				if (item.Contains("User ID"))
					saLoginName = item.Split('=').Last().Trim();
				else if (item.Contains("Password"))
					saPassword = item.Substring(item.IndexOf('=') + 1).Trim();
			}

			// Built anew on every Init, so each start gets fresh cache keys. SqlAuthentication is
			// set only when both login and password were found; otherwise it stays null.
			settings = new ExtendedServiceSettings()
			{
				ServiceName = "Gallerel Logging Service",
				ConnectionString = ConfigurationManager.ConnectionStrings["GallerelConfigDatabase"].ConnectionString,
				EnableDebugOutput = true, // Emit more output
				DefaultCacheTime = 5, // Seconds
				CacheKey_SearchFieldsInMessageTypes_ActiveDatabase = Guid.NewGuid().ToString(), // Needed for recreation of cache...
				CacheKey_SearchFieldsInMessageTypes_ArchiveDatabase = Guid.NewGuid().ToString(), // Needed for recreation of cache...
				SqlAuthentication = (!String.IsNullOrEmpty(saLoginName) && !String.IsNullOrEmpty(saPassword)) ?
				new SqlAuthentication() { UserId = saLoginName, Password = saPassword } : null
			};

			#endregion

			// Both engines receive the same settings field, so it has to be fully built first.
			_core = new Core(ref settings);
			_bizTalkCore = new LoggingService.BizTalk.Core(ref settings);

			var csvConfiguration = new CsvConfiguration(CultureInfo.CurrentCulture);
		}

		#endregion

		#region Events

		/// <summary>
		/// When implemented in a derived class, executes when a Start command is sent to the service by the Service Control Manager (SCM) or when the operating system starts (for a service that starts automatically). Specifies actions to take when the service starts.
		/// </summary>
		/// <param name="args"></param>
		protected override void OnStart(string[] args)
		{
			// Each time the process is loaded or reloaded we init params and settings
			Init();
		}

		/// <summary>
		/// When implemented in a derived class, executes when a Stop command is sent to the service by the Service Control Manager (SCM). Specifies actions to take when a service stops running.
		/// </summary>
		protected override void OnStop()
		{
			// Stops the engines in the order they were created.
			_core.Stop();
			_bizTalkCore.Stop();
		}

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="T:System.ServiceProcess.ServiceBase" /> and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		#endregion

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
	}
}
