/*
 * Gives the rest of the program read and write access to alarm configuration rows by calling named
 * SQL Server stored procedures through Dapper. Each public method packs its arguments into a
 * DynamicParameters bag and hands it to one of two private helpers: Query for alarms, or
 * QueryRecurrence for per-view recurrence rows. Both helpers open a connection from the DataAccess
 * base, run the procedure and split the joined columns into nested objects. Delete and
 * UpdateSentForAlarmInMonitorView instead execute directly inside an ambient TransactionScope, and
 * the write methods pass currentUser and a caller-supplied correlation id along with the data.
 */
using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Model.Config;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

namespace VALRITO.Libraries.DAL.Config
{
	public class Alarms : DataAccess
	{
		public Alarms(string connectionString, string currentUser)
			: base(connectionString, currentUser)
		{
		}

		public int CountAll(bool includeDeleted, string filter = "")
		{
			var p = new DynamicParameters();
			p.Add("@includeDeleted", includeDeleted);
			if (!string.IsNullOrEmpty(filter))
			{
				p.Add("@s", filter);
			}
			return Count(p, "cnfg_Alarms_CountAll");
		}

		public IList<Alarm> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "", string orderBy = "")
		{
			var p = new DynamicParameters();
			p.Add("@includeDeleted", includeDeleted);
			p.Add("@numberOfItems", numberOfItems);
			p.Add("@page", page);
			if (!string.IsNullOrEmpty(filter))
			{
				p.Add("@s", filter);
			}
			// The orderBy check uses IsNullOrWhiteSpace while the filter check uses IsNullOrEmpty,
			// so a filter of "  " is still sent but an orderBy of "  " is dropped.
			if (!string.IsNullOrWhiteSpace(orderBy))
			{
				p.Add("@orderBy", orderBy);
			}
			return Query(p, "cnfg_Alarms_SelectAll").ToList();
		}

		/// <summary>
		/// All three SelectAll overloads call the same procedure; any argument an overload lacks is
		/// simply not added to the parameter bag.
		/// </summary>
		public IList<Alarm> SelectAll(bool includeDeleted, string filter = "")
		{
			var p = new DynamicParameters();
			p.Add("@includeDeleted", includeDeleted);
			if (!string.IsNullOrEmpty(filter))
			{
				p.Add("@s", filter);
			}
			return Query(p, "cnfg_Alarms_SelectAll").ToList();
		}

		public IList<Alarm> SelectAll(bool includeDeleted)
		{
			var p = new DynamicParameters();
			p.Add("@includeDeleted", includeDeleted);
			return Query(p, "cnfg_Alarms_SelectAll").ToList();
		}

		/// <summary>
		/// The error flag is true, so any caller still using this name fails to compile; the body
		/// only forwards to SelectById.
		/// </summary>
		[Obsolete("Use SelectById", true)]
		public Alarm GetByKey(int alarmId)
		{
			return SelectById(alarmId);
		}

		public Alarm SelectById(int alarmId)
		{
			var p = new DynamicParameters();
			p.Add("@alarmId", alarmId);
			// FirstOrDefault yields null when no alarm has this id, so callers must handle a
			// missing row.
			return Query(p, "cnfg_Alarms_SelectByKey").FirstOrDefault();
		}

		public void Delete(int alarmId, Guid correlationId)
		{
			var p = new DynamicParameters();
			p.Add("@alarmId", alarmId);
			p.Add("@domainUser", currentUser);
			p.Add("@correlationId", correlationId);
			// Required joins an ambient transaction if one exists, otherwise it starts a new one,
			// and the connection opened inside enlists in it.
			using (var scope = new TransactionScope(TransactionScopeOption.Required))
			{
				using (var conn = GetSqlConnection())
				{
					conn.Execute("cnfg_Alarms_Delete", p, null, null, CommandType.StoredProcedure);
				}

				// If Execute throws, Complete is never reached, and disposing the scope rolls the
				// delete back.
				scope.Complete();
			}
		}

		/// <summary>
		/// Assembly is dereferenced without a null check, so it must be set before calling, while a
		/// null Stylesheet just sends a null stylesheetId. First throws if the procedure returns no
		/// row.
		/// </summary>
		public Alarm Insert(Alarm alarm, Guid correlationId)
		{
			var p = new DynamicParameters();
			p.Add("@name", alarm.Name);
			p.Add("@pluginGUID", alarm.Assembly.PluginGUID);
			p.Add("@description", alarm.Description);
			p.Add("@website", alarm.WebSite);
			p.Add("@stylesheetId", alarm.Stylesheet?.StylesheetId);
			p.Add("@settings", alarm.Settings);
			p.Add("@settingsSchema", alarm.SettingsSchema);
			p.Add("@usingStylesheet", alarm.UsingStylesheet);
			p.Add("@specificOptionsSchema", alarm.SpecificOptionsSchema);
			p.Add("@specificOptions", alarm.SpecificOptions);
			p.Add("@version", alarm.Assembly.Version);
			p.Add("@domainUser", currentUser);
			p.Add("@correlationId", correlationId);
			return Query(p, "cnfg_Alarms_Insert").First();
		}

		/// <summary>
		/// Only the editable fields are sent; name, plugin GUID, schemas, specific options and
		/// version are left to UpdatePlugin.
		/// </summary>
		public Alarm Update(Alarm alarm, Guid correlationId)
		{
			var p = new DynamicParameters();
			p.Add("@alarmId", alarm.AlarmId);
			p.Add("@description", alarm.Description);
			p.Add("@website", alarm.WebSite);
			p.Add("@isDeleted", alarm.IsDeleted);
			p.Add("@stylesheetId", alarm.Stylesheet?.StylesheetId);
			p.Add("@settings", alarm.Settings);
			p.Add("@domainUser", currentUser);
			p.Add("@correlationId", correlationId);
			return Query(p, "cnfg_Alarms_Update").First();
		}

		/// <summary>
		/// This is the counterpart of Update: it sends plugin-derived fields but not description,
		/// website, stylesheet or settings.
		/// </summary>
		public Alarm UpdatePlugin(Alarm alarm, Guid correlationId)
		{
			var p = new DynamicParameters();
			p.Add("@alarmId", alarm.AlarmId);
			p.Add("@name", alarm.Name);
			p.Add("@pluginGUID", alarm.Assembly.PluginGUID);
			p.Add("@settingsSchema", alarm.SettingsSchema);
			p.Add("@usingStylesheet", alarm.UsingStylesheet);
			p.Add("@specificOptionsSchema", alarm.SpecificOptionsSchema);
			p.Add("@specificOptions", alarm.SpecificOptions);
			p.Add("@isDeleted", alarm.IsDeleted);
			p.Add("@version", alarm.Assembly.Version);
			p.Add("@domainUser", currentUser);
			p.Add("@correlationId", correlationId);
			return Query(p, "cnfg_Alarms_UpdatePlugin").First();
		}

		public List<Alarm> SelectForMonitorView(int monitorViewId)
		{
			var p = new DynamicParameters();
			// The procedure's parameter is named @messageViewId, yet it receives the monitor view
			// id.
			p.Add("@messageViewId", monitorViewId);
			return Query(p, "cnfg_Alarms_SelectByMessageViewId").ToList();
		}

		public AlarmRecurrence SelectRecurrenceForAlarmInMonitorView(int alarmId, int monitorViewId)
		{
			var p = new DynamicParameters();
			p.Add("@alarmId", alarmId);
			p.Add("@messageViewId", monitorViewId);
			return QueryRecurrence(p, "cnfg_AlarmRecurrence_SelectByAlarmIdAndMessageViewId").FirstOrDefault();
		}

		public void UpdateSentForAlarmInMonitorView(int alarmId,
			int monitorViewId,
			MonitorStatusCode lastSentStatusCode,
			DateTime lastSentDateTime)
		{
			var p = new DynamicParameters();
			p.Add("@alarmId", alarmId);
			p.Add("@messageViewId", monitorViewId);
			p.Add("@lastSentStatusCode", (int)lastSentStatusCode); // this is so as not to break old client versions
			p.Add("@lastSent", lastSentDateTime);

			using (var scope = new TransactionScope(TransactionScopeOption.Required))
			{
				using (var conn = GetSqlConnection())
				{
					conn.Execute("cnfg_AlarmRecurrence_UpdateStatusByAlarmIdAndMessageViewId",
						p, null, null, CommandType.StoredProcedure);
				}
				scope.Complete();

			}
		}

		private IEnumerable<AlarmRecurrence> QueryRecurrence(DynamicParameters p, string procedureName)
		{
			using (var conn = GetSqlConnection())
			{
				// The splitOn list cuts each row into six parts: the columns before
				// OkTimeIntervalId fill the AlarmRecurrence, and each later id column starts the
				// next TimeInterval.
				return conn.Query<AlarmRecurrence, TimeInterval, TimeInterval, TimeInterval, TimeInterval, TimeInterval, AlarmRecurrence>(procedureName,
					(ar, oti, wti, eti, uti, sti) =>
					{
						// Each interval is attached only when it exists and carries an id. This
						// way a row whose interval columns come back empty leaves that property
						// unassigned instead of holding a blank interval.
						if (oti != null)
						{
							if (oti.TimeIntervalId.HasValue)
							{
								ar.OkTimeInterval = oti;
							}
						}
						if (wti != null)
						{
							if (wti.TimeIntervalId.HasValue)
							{
								ar.WarningTimeInterval = wti;
							}
						}
						if (eti != null)
						{
							if (eti.TimeIntervalId.HasValue)
							{
								ar.ErrorTimeInterval = eti;
							}
						}
						if (uti != null)
						{
							if (uti.TimeIntervalId.HasValue)
							{
								ar.UnavailableTimeInterval = uti;
							}
						}
						if (sti != null)
						{
							if (sti.TimeIntervalId.HasValue)
							{
								ar.ConnectionErrorTimeInterval = sti;
							}
						}
						return ar;
					},
					p,
					splitOn: "OkTimeIntervalId,WarningTimeIntervalId,ErrorTimeIntervalId,UnavailableTimeIntervalId,ConnectionErrorTimeIntervalId",
					commandType: CommandType.StoredProcedure);
			}
		}

		private IEnumerable<Alarm> Query(DynamicParameters p, string procedureName)
		{
			using (var conn = GetSqlConnection())
			{
				// Columns before PluginGUID map to Alarm, those from PluginGUID up to StylesheetId
				// map to AlarmAssembly, and the rest map to Stylesheet. Unlike QueryRecurrence,
				// both parts are assigned without checks. Dapper buffers by default, so the rows
				// are read before the connection is disposed.
				return conn.Query<Alarm, AlarmAssembly, Stylesheet, Alarm>(procedureName, (a, aa, s) =>
					{
						a.Assembly = aa;
						a.Stylesheet = s;
						return a;
					},
					p, splitOn: "PluginGUID,StylesheetId", commandType: CommandType.StoredProcedure);
			}
		}
	}
}
