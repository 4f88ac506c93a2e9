/*
 * Defines Application as a monitor item with its monitor agent and related articles, plus two
 * comparers. One comparer treats applications as equal when they share a monitor agent id and a
 * name, ignoring case. The other requires the same Name and Description, with case counted.
 */
using System;
using System.Collections.Generic;
using VALRITO.Libraries.Model.Config.Comparers;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;

namespace VALRITO.Libraries.Model.Config
{

    [global::System.Data.Services.Common.DataServiceKey("ApplicationId")]
    public class Application : MonitorItem
    {
        public int? ApplicationId { get; set; }
        public MonitorAgent MonitorAgent { get; set; }
        public List<Article> Articles { get; set; }

        public override Types.ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.Application;
        }
    }

    public class ApplicationNameMonitorAgentComparer : global::System.Collections.Generic.IEqualityComparer<Application>
    {
        /// <summary>
        /// Both MonitorAgent values must be non-null, because their ids are read without a check.
        /// </summary>
        public bool Equals(Application x, Application y)
        {
            if (Object.ReferenceEquals(x, y)) return true;

            //Check whether any of the compared objects is null.
            if (x is null || y is null)
                return false;

            //Check whether the objects' properties are equal.
            if (x.MonitorAgent.MonitorAgentId != y.MonitorAgent.MonitorAgentId)
                return false;

            return string.Compare(x.Name, y.Name, true) == 0;
        }

        /// <summary>
        /// Hashes only the name, with the same case-insensitive rule as Equals, so equal
        /// applications hash alike; same-named applications under different agents simply share a
        /// hash.
        /// </summary>
        public int GetHashCode(Application obj) => StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Name);
    }

    public class ApplicationDataComparer : global::System.Collections.Generic.IEqualityComparer<Application>
    {
        /// <summary>
        /// ApplicationId and MonitorAgent are ignored, so two applications match on content alone.
        /// </summary>
        public bool Equals(Application x, Application y)
        {
            if (Object.ReferenceEquals(x, y)) return true;

            //Check whether any of the compared objects is null.
            if (x is null || y is null)
                return false;

            //Check whether the objects' properties are equal.
            if (string.Compare(x.Name, y.Name, false) != 0)
                return false;
            if (string.Compare(x.Description, y.Description, false) != 0)
                return false;

            return true;
        }

        /// <summary>
        /// Only Name is hashed; Equals compares it exactly, so equal applications share a hash.
        /// </summary>
        public int GetHashCode(Application obj) => obj.Name.GetHashCode();
    }
}
