/*
 * DisplayFieldConfiguration groups an ordered set of display fields under a required name. It also
 * holds a view type, active and deleted flags, and created and changed audit values. It stands
 * alone rather than deriving from a config base class. DisplayFieldConfigurationComparer matches
 * two configurations only by their id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data.Services.Common;

namespace VALRITO.Libraries.Model.Config
{
    /// <summary>
    /// Stores a displayFieldConfiguration
    /// </summary>
    [Serializable]
    [DataServiceKey("DisplayFieldConfigurationId")]
    public class DisplayFieldConfiguration
    {
        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public DisplayFieldConfiguration()
        {
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Nullable key named by DataServiceKey; null means no id has been set.
        /// </summary>
        public int? DisplayFieldConfigurationId { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description { get; set; }

        public List<DisplayField> DisplayFields { get; set; }

        public DisplayFieldViewType ViewType { get; set; }

        #endregion

        #region IConfigActiveDeleteItem Implementation

        /// <summary>
        /// DefaultValue only describes a default to tools and serializers that read it. The empty
        /// constructor does not set IsActive, so a new instance starts with false.
        /// </summary>
        [DefaultValue(true)]
        public bool IsActive { get; set; }

        [DefaultValue(false)]
        public bool IsDeleted { get; set; }

        #endregion

        #region IConfigCreatedChanged Implementation

        public string CreatedBy { get; set; }

        public DateTime Created { get; set; }

        public string ChangedBy { get; set; }

        public DateTime Changed { get; set; }

        #endregion

    }

    /// <summary>
    /// Compares two DisplayFieldConfigurations to determine whether or not they are the same
    /// </summary>
    public class DisplayFieldConfigurationComparer : IEqualityComparer<DisplayFieldConfiguration>
    {

        #region IEqualityComparer Implementation

        public bool Equals(DisplayFieldConfiguration x, DisplayFieldConfiguration y)
        {
            if (Object.ReferenceEquals(x, y))
            {
                return true;
            }

            if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
            {
                return false;
            }

            // Two configurations that both lack an id compare equal, since int? equality treats
            // null as equal to null.
            return (x.DisplayFieldConfigurationId == y.DisplayFieldConfigurationId);
        }

        public int GetHashCode(DisplayFieldConfiguration obj)
        {
            // A null id hashes to 0, consistent with Equals.
            return obj.DisplayFieldConfigurationId.GetHashCode();
        }
        #endregion
    }

}
