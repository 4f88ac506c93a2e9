using System;
using System.Collections.Generic;
using System.Data.Services.Common;
using System.ComponentModel.DataAnnotations;

namespace VALRITO.Libraries.Model.Config
{
    /// <summary>
    /// Stores an external instance
    /// </summary>
    [Serializable]
    [DataServiceKey("ExternalInstanceId")]
    public class ExternalInstance
    {

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public ExternalInstance()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// System set value.
        /// </summary>
        public int? ExternalInstanceId { get; set; }
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        [Required]
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Gets or sets the URI.
        /// </summary>
        public string URI { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is deleted.
        /// </summary>
        public bool IsDeleted { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is alive.
        /// </summary>
        public bool IsAlive { get; set; }
        /// <summary>
        /// Gets or sets the created by.
        /// </summary>
        public string CreatedBy { get; set; }
        /// <summary>
        /// Gets or sets the created.
        /// </summary>
        public DateTime Created { get; set; }
        /// <summary>
        /// Gets or sets the changed by.
        /// </summary>
        public string ChangedBy { get; set; }
        /// <summary>
        /// Gets or sets the changed.
        /// </summary>
        public DateTime Changed { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// An id of exactly 0 marks a system instance; a null id, meaning unsaved, does not.
        /// </summary>
        public bool IsSystemProperty
        {
            get
            {
                return ExternalInstanceId == 0;
            }
        }

        #endregion


    }

    /// <summary>
    /// Matches external instances by id only; two null ids are treated as equal.
    /// </summary>
    public class ExternalInstanceComparer : IEqualityComparer<ExternalInstance>
    {

        #region IEqualityComparer Implementation

        public bool Equals(ExternalInstance x, ExternalInstance y)
        {
            if (Object.ReferenceEquals(x, y))
            {
                return true;
            }

            if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
            {
                return false;
            }

            return (x.ExternalInstanceId == y.ExternalInstanceId);
        }

        public int GetHashCode(ExternalInstance obj)
        {
            return obj.ExternalInstanceId.GetHashCode();
        }
        #endregion

    }

}
