/*
 * Defines a status code that a log agent can report, with a required status number and
 * description. It also holds a comparer that matches codes by LogStatusCodeId, treating the same
 * reference, or two non-null codes with equal ids, as equal.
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
    [DataServiceKey("LogStatusCodeId")]
    public class LogStatusCode : ConfigActiveDeletedItem
    {
        public int? LogStatusCodeId { get; set; }

        [Required]
        public int LogStatus { get; set; }

        [Required]
        public string Description { get; set; }

        public string URL { get; set; }

        public LogStatusCodeType LogStatusCodeType { get; set; }

        public LogAgent LogAgent { get; set; }

        public override int? GetItemId()
        {
            return LogStatusCodeId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.LogStatusCode;
        }
    }

    public class LogStatusCodeComparer : IEqualityComparer<LogStatusCode>
    {
        public bool Equals(LogStatusCode x, LogStatusCode y)
        {
            if (ReferenceEquals(x, y)) return true;

            return x != null && y != null && (x.LogStatusCodeId == y.LogStatusCodeId);
        }

        /// <summary>
        /// Expects a non-null code. A null id hashes to zero, so id-less codes share one bucket,
        /// which matches Equals calling them equal.
        /// </summary>
        public int GetHashCode(LogStatusCode obj)
        {
            return obj.LogStatusCodeId.GetHashCode();
        }
    }
}
