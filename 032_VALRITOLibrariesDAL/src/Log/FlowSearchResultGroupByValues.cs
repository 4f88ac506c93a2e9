/*
 * Holds one row of grouped results with no logic of its own: a group number, four string values,
 * and the log database id, event count, first and last timestamps, agent value id and status
 * fields that go with that group.
 */
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Model;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Log;
using log4net;
using Microsoft.Data.SqlClient;
using System;

namespace VALRITO.Libraries.DAL.Log
{
    internal class FlowSearchResultGroupByValues
    {
        public long GroupNumber { get; set; }
        public string Value0 { get; set; }
        public string Value1 { get; set; }
        public string Value2 { get; set; }
        public string Value3 { get; set; }

        public int LogDatabaseId { get; set; }
        public long NumberOfEvents { get; set; }
        /// <summary>
        /// Being DateTimeOffset, first and last times keep their offsets and compare by instant
        /// across zones.
        /// </summary>
        public DateTimeOffset FirstLogDateTime { get; set; }
        public DateTimeOffset LastLogDateTime { get; set; }
        public long LogAgentValueId { get; set; }
        public long LogStatus { get; set; }
        public LogStatusCodeType LogStatusCodeType { get; set; }
    }
}
