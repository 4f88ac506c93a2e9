/*
 * EndPoint is a repository item that starts active. It holds a URI and a dynamic URI, a direction,
 * an end point type, a log agent, linked services and log points, a default message type, and an
 * event count with first and last seen values. Derived properties translate stored values: a
 * write-only integer setter feeds the direction enum, and read-only properties give the direction
 * and type names and whether the id is zero. EndPointComparer matches end points by id alone.
 */
using System;
using System.Collections.Generic;
using System.Data.Services.Common;
using VALRITO.Libraries.Model.Config.Interfaces;
using System.ComponentModel.DataAnnotations;

namespace VALRITO.Libraries.Model.Config
{
    /// <summary>
    /// Stores an end point
    /// </summary>
    [Serializable]
    [DataServiceKey("EndPointId")]
    public class EndPoint : RepositoryItem
    {

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public EndPoint()
            : base()
        {
            IsActive = true;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Overrides the RepositoryItem to add additional validation
        /// </summary>
        [Required]
        [StringLength(1024)]
        public override string Name
        {
            get
            {
                // Storage stays in the base class; the override exists to add Required and a
                // 1024-character limit for validation.
                return base.Name;
            }
            set
            {
                base.Name = value;
            }
        }

        /// <summary>
        /// System set value.
        /// </summary>
        public int? EndPointId { get; set; }

        /// <summary>
        /// A URI to uniquely identify the EndPoint
        /// </summary>
        [StringLength(4000)]
        public string URI { get; set; }
        /// <summary>
        /// A Dynamic URI to uniquely identify the EndPoint
        /// </summary>
        [StringLength(4000)]
        public string DynamicURI { get; set; }
        /// <summary>
        /// Log text associated with the EndPoint.
        /// </summary>
        public string LogText { get; set; }

        public Direction DirectionId { get; set; }
        public EndPointType EndPointType { get; set; }
        public LogAgent LogAgent { get; set; }
        public IList<Service> Services { get; set; }
        public MessageType DefaultMessageType { get; set; }

        #endregion

        #region Public Methods

        public bool IsSystemProperty
        {
            get
            {
                // True only for id 0; a null id gives false, since comparing a null int? with 0
                // yields false.
                return EndPointId == 0;
            }
        }

        public int DirectionValue
        {
            set
            {
                // Round-trips the integer through its text, so 1 parses as the Direction member
                // with value 1. Enum.Parse also accepts numbers that have no named member.
                DirectionId = (Direction)Enum.Parse(typeof(Direction), value.ToString());
            }
        }

        public virtual string DirectionName
        {
            get
            {
                // Returns null when DirectionId has no named member.
                return Enum.GetName(typeof(Direction), DirectionId);
            }
        }

        public virtual string EndPointTypeName
        {
            get
            {
                if (EndPointType != null)
                {
                    return EndPointType.Name;
                }
                // An end point with no type gets an empty name instead of null.
                return string.Empty;
            }
        }

        public long? EventCount { get; set; }

        public DateTime? EventFirstSeen { get; set; }

        public DateTime? EventLastSeen { get; set; }

        public List<LogPoint> LogPoints { get; set; }

        #endregion

        #region RepositoryItemBase Overrides

        /// <summary>
        /// Gets the type of Config item this entity item represents
        /// </summary>
        /// <returns>ConfigItemTypes</returns>
        /// <remarks>This method can be overloaded by the inheriting class</remarks>
        public override Types.ConfigItemTypes GetConfigItemType()
        {
            return Types.ConfigItemTypes.EndPoint;
        }

        #endregion

    }

    public class EndPointComparer : IEqualityComparer<EndPoint>
    {

        #region IEqualityComparer Implementation

        public bool Equals(EndPoint x, EndPoint y)
        {
            if (Object.ReferenceEquals(x, y))
            {
                return true;
            }

            if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
            {
                return false;
            }

            // Two end points without an id compare equal.
            return (x.EndPointId == y.EndPointId);
        }

        public int GetHashCode(EndPoint obj)
        {
            // A null id hashes to 0.
            return obj.EndPointId.GetHashCode();
        }
        #endregion
    }

}
