/*
 * Groups a named set of TimeInterval entries with a flag for detailed time search, a soft-delete
 * flag and created and changed audit fields. It has no methods and no base class, so all these
 * fields are declared directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Services.Common;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable()]
    [DataServiceKey("TimeIntervalConfigId")]
    public class TimeIntervalConfig
    {
        public TimeIntervalConfig()
        {

        }
        public Int32? TimeIntervalConfigId { get; set; }

        public string Name { get; set; }
        public string Description { get; set; }

        public Boolean AllowDetailedTimeSearch { get; set; }


        #region [ Implemented ConfigActiveDeletedItem properties ]

        public bool IsDeleted { get; set; }

        #endregion

        #region [ IConfigItem ]

        public IList<TimeInterval> TimeIntervals { get; set; }

        public string CreatedBy { get; set; }

        public DateTime Created { get; set; }

        public string ChangedBy { get; set; }

        public DateTime Changed { get; set; }

        #endregion
    }

}
