/*
 * Describes a span as a non-negative Quantity of a TimeUnit, with audit fields, and applies that
 * span to dates. Add moves a DateTime forward with the calendar-aware DateTime methods, and
 * ToTimeSpan measures the span from the current UTC time. TimeIntervalValueComparer matches
 * intervals by quantity and unit alone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Services.Common;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable()]
    [DataServiceKey("TimeIntervalId")]
    public class TimeInterval
    {
        public TimeInterval()
        {

        }
        public Int32? TimeIntervalId { get; set; }

        [Required]
        [Range(0, Int32.MaxValue)]
        public int Quantity { get; set; }

        [Required]
        public TimeUnit Unit { get; set; }

        public string Description { get; set; }


        #region [ Implemented IConfigItem properties ]

        public bool IsDeleted { get; set; }

        public string CreatedBy { get; set; }

        public DateTime Created { get; set; }

        public string ChangedBy { get; set; }

        public DateTime Changed { get; set; }

        #endregion
        /// <summary>
        /// Weeks become Quantity * 7 days. Months and years follow the calendar, so adding 1 month
        /// to 31 January lands on 28 or 29 February.
        /// </summary>
        public DateTime Add(DateTime dt)
        {           
            if (this.Unit == Model.Config.TimeUnit.Seconds)
            {
                return dt.AddSeconds(Quantity);

            }
            if (this.Unit == Model.Config.TimeUnit.Minutes)
            {
                return dt.AddMinutes(Quantity);

            }
            if (this.Unit == Model.Config.TimeUnit.Hours)
            {
                return dt.AddHours(Quantity);

            }
            if (this.Unit == Model.Config.TimeUnit.Days)
            {
                return dt.AddDays(Quantity);
            }
            if (this.Unit == Model.Config.TimeUnit.Weeks)
            {
                return dt.AddDays(Quantity * 7);

            }
            if (this.Unit == Model.Config.TimeUnit.Months) 
            {
                return dt.AddMonths(Quantity);
                

            }
            if (this.Unit == Model.Config.TimeUnit.Years)
            {
                return dt.AddYears(Quantity);
            }
            // Reached for any Unit value that none of the checks above handle.
            throw new ArgumentException("TimeInterval has unknown TimeUnit");
        }
        /// <summary>
        /// Because month and year lengths vary, the result depends on the current date: 1 Months
        /// gives anything from 28 to 31 days.
        /// </summary>
        public TimeSpan ToTimeSpan()
        {
           return Add(DateTime.Now.ToUniversalTime()) -  DateTime.Now.ToUniversalTime();
        }
    }
    public class TimeIntervalValueComparer : IEqualityComparer<TimeInterval>
    {
        public bool Equals(TimeInterval x, TimeInterval y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            return x.Quantity == y.Quantity && x.Unit == y.Unit;
        }

        public int GetHashCode(TimeInterval obj)
        {
            // Hashes the quantity joined to the unit name, so 5 Minutes hashes as "5Minutes"; this
            // uses the same fields Equals compares.
            return (obj.Quantity + obj.Unit.ToString()).GetHashCode();
        }
    }
}
