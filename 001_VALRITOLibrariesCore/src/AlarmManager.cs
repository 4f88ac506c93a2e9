/*
 * Manages alarm records over an Alarms data context, including per-monitor-view data: the alarms
 * in a view, an alarm's recurrence there, and the status and time last sent. Reads pass straight
 * to the context, with true for the "all" methods and false for the "active" ones. Save chooses
 * update or insert by whether AlarmId has a value. Restore reuses GetById and then updates
 * directly. No results are cached.
 */
using VALRITO.Libraries.Core.Interfaces;
using VALRITO.Libraries.DAL.Config;
using VALRITO.Libraries.Model.Config;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALRITO.Libraries.Core
{
    public class AlarmManager : BaseManager
    {
        #region Declaration Section

        private readonly Alarms _alarmContext;

        #endregion Declaration Section

        #region Constructors

        public AlarmManager(string connectionString, string domainUser)
            : base(connectionString, domainUser)
        {
            _alarmContext = new Alarms(connectionString, domainUser);
        }

        #endregion Constructors

        #region Get

        public IList<Alarm> GetAll()
        {
            return this._alarmContext.SelectAll(true);
        }

        public IList<Alarm> GetAllActive()
        {
            return this._alarmContext.SelectAll(false);
        }

        /// <summary>
        /// The context's result is copied into a new list with ToList.
        /// </summary>
        public IList<Alarm> GetAll(int numberOfItems, int page, string filter = "", string orderBy = "")
        {
            return this._alarmContext.SelectAll(true, numberOfItems, page, filter, orderBy).ToList();
        }

        public IList<Alarm> GetAllActive(int numberOfItems, int page, string filter = "", string orderBy = "")
        {
            return this._alarmContext.SelectAll(false, numberOfItems, page, filter, orderBy).ToList();
        }

        public int CountAll(string filter = "")
        {
            return this._alarmContext.CountAll(true, filter);
        }

        public int CountAllActive(string filter = "")
        {
            return this._alarmContext.CountAll(false, filter);
        }

        [Obsolete("Use GetById")]
        public Alarm GetByKey(int alarmId)
        {
            return this.GetById(alarmId);
        }

        public Alarm GetById(int alarmId)
        {
            return this._alarmContext.SelectById(alarmId);
        }

        public IList<Alarm> GetAllByMonitorView(int monitorViewId)
        {
            return this._alarmContext.SelectForMonitorView(monitorViewId);
        }

        /// <summary>
        /// Reads per-view data for one alarm and view pair; SetSentForAlarmInMonitorView writes the
        /// last-sent status and time for the same pair.
        /// </summary>
        public AlarmRecurrence GetRecurrenceForAlarmInMonitorView(int alarmId, int monitorViewId)
        {
            return _alarmContext.SelectRecurrenceForAlarmInMonitorView(alarmId, monitorViewId);
        }

        public void SetSentForAlarmInMonitorView(int alarmId, int monitorViewId, MonitorStatusCode lastSentStatusCode, DateTime lastSentDateTime)
        {
            this._alarmContext.UpdateSentForAlarmInMonitorView(alarmId, monitorViewId, lastSentStatusCode, lastSentDateTime);
        }
        #endregion Get

        #region Insert, Update, Delete

        public Alarm Insert(Alarm alarm, Guid correlationId)
        {
            return _alarmContext.Insert(alarm, GetGuid(correlationId));
        }

        /// <summary>
        /// Only the id goes to the context, so AlarmId must have a value; reading .Value on an
        /// empty id throws InvalidOperationException.
        /// </summary>
        public void Delete(Alarm alarm, Guid correlationId)
        {
            this._alarmContext.Delete(alarm.AlarmId.Value, GetGuid(correlationId));
        }

        /// <summary>
        /// GetById must find the alarm, since IsDeleted is set on the result without a null check.
        /// The update goes straight to the context rather than through Save.
        /// </summary>
        public Alarm Restore(int alarmId, Guid correlationId)
        {
            var alarm = GetById(alarmId);
            alarm.IsDeleted = false;
            return _alarmContext.Update(alarm, GetGuid(correlationId));
        }
        #endregion

        #region Save 

        /// <summary>
        /// An alarm with an AlarmId is updated; otherwise it is inserted. Either way, the caller
        /// receives the alarm the context returns.
        /// </summary>
        public virtual Alarm Save(Alarm alarm, Guid correlationId)
        {
            if (alarm.AlarmId.HasValue)
            {
                return this._alarmContext.Update(alarm, GetGuid(correlationId));
            }
            else
            {
                return _alarmContext.Insert(alarm, correlationId);
            }
        }

        /// <summary>
        /// A separate context call from Save's Update, used to write the alarm's plugin data.
        /// </summary>
        public Alarm UpdatePlugin(Alarm alarm, Guid correlationId)
        {
            return this._alarmContext.UpdatePlugin(alarm, GetGuid(correlationId));
        }
        #endregion Save
    }
}
