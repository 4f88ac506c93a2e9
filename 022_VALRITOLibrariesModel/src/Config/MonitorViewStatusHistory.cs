/*
 * Holds one recorded status change of a monitor view, with a long id, the view id, status code and
 * time. A second type pairs a list of such entries with a Previous entry, a Next entry and the
 * view they belong to.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Services.Common;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable]
    public class MonitorViewStatusHistory
    {
        public long MonitorViewStatusHistoryId { get; set; }
        public int MonitorViewId { get; set; }
        public MonitorStatusCode StatusCode { get; set; }
        public DateTime DateTime { get; set; }
    }


	[Serializable]
	public class MonitorViewStatusHistoryInTimeSpan
	{
		public MonitorViewStatusHistory Previous { get; set; }
		public MonitorViewStatusHistory Next { get; set; }
		public List<MonitorViewStatusHistory> List { get; set; }
		public MonitorView MonitorView { get; set; }
	}
}
