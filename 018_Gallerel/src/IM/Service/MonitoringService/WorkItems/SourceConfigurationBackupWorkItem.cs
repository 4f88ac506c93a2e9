/*
 * Backs up the configuration of each active monitoring agent on a timer. A run checks the serial
 * key itself, first against ProductId and then against LegacyProductId. It loads the latest stored
 * backup of every agent once. For each active agent, it requests the configuration through the
 * service bus relay or the default connection. A new backup row is inserted only when the response
 * is OK with a result, and either no backup exists or the stored hash differs from the MD5 hash of
 * the response's UTF-8 bytes. A failure for one agent is logged as a warning and the loop
 * continues; any other failure ends the run.
 */
namespace IM.Service.MonitoringService.WorkItems
{
	using System;
	using System.Linq;
	using System.Net;
	using System.Text;
	using VALRITO.Libraries.Common.ProductSecurity;
	using VALRITO.Libraries.Core;
	using VALRITO.Libraries.CoreServices;
	using VALRITO.Libraries.Model.Config;
	using VALRITO.Libraries.Model.Config.Interfaces;
	using VALRITO.Libraries.Model.Log;
	using VALRITO.Libraries.Service.Contracts;
	using VALRITO.Libraries.Utils.Helpers;
	using IM.Service.MonitoringService.Helpers;

	internal class SourceConfigurationBackupWorkItem : CoreServiceWorkItem
	{
		private const int ProductId = 3;
		private const int LegacyProductId = 1;

		private readonly IServiceSettings _setting;
		private readonly MonitorAgentManager _monitorAgentManager;
		private readonly MonitorAgentConfigurationBackupManager _monitorAgentConfigurationBackupManager;

		internal SourceConfigurationBackupWorkItem(double interval, string currentUser, ref IServiceSettings settings) : base(interval, currentUser, ref settings)
		{
			WorkItemName = "SourceConfigurationBackupWorkItem";
			this._setting = settings;
			
			this._monitorAgentManager = new MonitorAgentManager(settings.ConnectionString, currentUser);
			this._monitorAgentConfigurationBackupManager = new MonitorAgentConfigurationBackupManager(settings.ConnectionString, currentUser);
		}


		protected override void Run()
		{
			var auditManagerIntraBusinessAuto = new LogAuditHelper("Monitoring Service", "Source Configuration Backup Worker");

			string message = string.Empty;

			try
			{
				auditManagerIntraBusinessAuto.StartTimer();

				var customerName = ((Parameter)systemParameterManager.GetByKey(SystemParameterKeys.CustomerName)).Value;
				var serialKey = ((Parameter)systemParameterManager.GetByKey(SystemParameterKeys.ProductKey)).Value;

				// The key is checked here rather than through IsSerialKeyValid. If both product
				// ids fail, the run ends without any entry.
				var key = SerialKeyVerification.VerifyKey(ProductId, customerName, serialKey);

				if (!key.IsValid)
				{
					key = SerialKeyVerification.VerifyKey(LegacyProductId, customerName, serialKey);
				}

				if (key.IsValid)
				{
					var sourcesThatAreActive = _monitorAgentManager.GetAllActive();

					// With no active agents, the stored backups are not loaded at all.
					if (sourcesThatAreActive.Count > 0)
					{
						// Get all lattest backups of all source configurations
						var sourceConfigurationBackups = _monitorAgentConfigurationBackupManager.GetAllLightLatest();

						foreach (MonitorAgent source in sourcesThatAreActive)
						{
							try
							{
								ServerData result;

								if (source.ConnectionType == ConnectionType.ServiceBusRelay)
								{
									result = MonitorAgentConfigurationBackupHelper.RequestMethodServiceBusRelay(source);
								}
								else
								{
									result = MonitorAgentConfigurationBackupHelper.RequestMethodDefault(source);
								}

								if (result.HttpStatusCode == HttpStatusCode.OK && result.Result != null)
								{
									MonitorAgentConfigurationBackup configurationBackup = null;

									// SingleOrDefault throws if two latest backups share this
									// agent's id, and .Value throws if either id is null. In both
									// cases the catch below skips only this agent.
									configurationBackup = sourceConfigurationBackups.SingleOrDefault(obj => obj.MonitorAgent.MonitorAgentId.Value == source.MonitorAgentId.Value);

									var configdata = GetBytes(result.Result);
									var hash = GetHash(configdata);

									// If the stored hash was computed from the same text, nothing
									// is inserted. Changed text gives a different hash and a new
									// row, short of an MD5 collision.
									if (configurationBackup == null || !hash.Equals(configurationBackup.Hash))
									{
										var monitorAgentConfigurationBackup = new MonitorAgentConfigurationBackup
										{
											MonitorAgent = source,
											Configuration = configdata,
											Hash = hash,
											Size = configdata.Length
										};

										// The cast of CorrelationId to Guid throws if it is null,
										// and that failure is reported for this agent only.
										_monitorAgentConfigurationBackupManager.Insert(monitorAgentConfigurationBackup, (Guid)auditManagerIntraBusinessAuto.CorrelationId);
									}
								}
							}
							catch (Exception exc)
							{
								var internalMessage =
									$"Gallerel Monitoring Service: Failure occurred when backing up agent configuration for Source: '{source.Name}', SourceId: {source.MonitorAgentId}";
								LogWarning(internalMessage, exc);

								message = $"Failure occurred when backing up agent configuration: '{source.Name}', SourceId: {source.MonitorAgentId}, Exception: '{exc}'";
								auditManager.Save(auditManagerIntraBusinessAuto.CreateLog(message, LogAuditStatus.Faulted, LogAuditLevel.Warning));
							}
						}
					}
				}
			}
			catch (Exception exc)
			{
				var internalMessage = $"Gallerel Monitoring Service: Failure occurred when backing up agent configurations";
				LogError(internalMessage, exc);

				message = $"Failure occurred when backing up source configurations, Exception: '{exc}'";
				auditManager.Save(auditManagerIntraBusinessAuto.CreateLog(message, LogAuditStatus.Faulted, LogAuditLevel.Error));
			}
		}

		private static Byte[] GetBytes(string str)
		{
			// The same UTF-8 bytes are both stored and hashed, so the Hash always matches the
			// stored Configuration.
			return Encoding.UTF8.GetBytes(str);
		}

		private static string GetHash(byte[] bytes)
		{
			string md5Sum = null;

			using (var md5 = System.Security.Cryptography.MD5.Create())
			{
				// BitConverter produces dash-separated uppercase hex pairs. Removing the dashes
				// leaves 32 characters for the 16-byte digest. The string comparison above is
				// case-sensitive, so stored hashes must use the same uppercase form.
				md5Sum = BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", "");
			}

			return md5Sum;
		}
	}
}
