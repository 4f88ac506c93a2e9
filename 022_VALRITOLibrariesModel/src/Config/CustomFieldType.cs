using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data.Services.Common;
using System.Runtime.Serialization;

namespace VALRITO.Libraries.Model.Config
{
    /// <summary>
    /// Stores a custom field type
    /// </summary>
    [Serializable]
    [DataServiceKey("CustomFieldTypeId")]
    public class CustomFieldType
    {

        #region Public Properties

        /// <summary>
        /// Unique identifier.
        /// </summary>
        public int? CustomFieldTypeId { get; set; }
        /// <summary>
        /// System set value
        /// </summary>
        [Required]
        public Guid? PluginGUID { get; set; }
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        [Required]
        [StringLength(255)]
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// A limit of 1024 characters, the same as CustomValue.WebSite.
        /// </summary>
        [Display(Name = "Web Site")]
        [StringLength(1024)]
        public string WebSite { get; set; }

        /// <summary>
        /// System set value
        /// </summary>
        public string Settings { get; set; }
        /// <summary>
        /// OOB Value
        /// </summary>
        [IgnoreDataMember]
        public string SettingsSchema { get; set; }

        /// <summary>
        /// System set value
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is deleted.
        /// </summary>
        [DefaultValue(false)]
        public bool IsDeleted { get; set; }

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

    }

    /// <summary>
    /// Matches custom field types by id only; a null id equals another null id.
    /// </summary>
    public class CustomFieldTypeComparer : IEqualityComparer<CustomFieldType>
    {

        #region IEqualityComparer Implementation

        public bool Equals(CustomFieldType x, CustomFieldType y)
        {
            if (Object.ReferenceEquals(x, y))
            {
                return true;
            }

            if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
            {
                return false;
            }

            return (x.CustomFieldTypeId == y.CustomFieldTypeId);
        }

        public int GetHashCode(CustomFieldType obj)
        {
            return obj.CustomFieldTypeId.GetHashCode();
        }

        #endregion
    }

    /// <summary>
    /// Matches custom field types by name, ignoring case. The hash also ignores case,
    /// so names that differ only in case hash the same.
    /// </summary>
    public class CustomFieldTypeNameComparer : IEqualityComparer<CustomFieldType>
    {

        #region IEqualityComparer Implementation

        public bool Equals(CustomFieldType x, CustomFieldType y)
        {
            if (Object.ReferenceEquals(x, y))
            {
                return true;
            }

            if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
            {
                return false;
            }

            return (string.Compare(x.Name, y.Name, true) == 0);
        }

        public int GetHashCode(CustomFieldType obj)
        {
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Name);
        }

        #endregion
    }

    /// <summary>
    /// Matches types by plugin GUID. Two types without a GUID count as equal.
    /// </summary>
    public class CustomFieldTypeGUIDComparer : IEqualityComparer<CustomFieldType>
    {

        #region IEqualityComparer Implementation

        public bool Equals(CustomFieldType x, CustomFieldType y)
        {
            if (Object.ReferenceEquals(x, y))
            {
                return true;
            }

            if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
            {
                return false;
            }

            // If only one side has a GUID, they never match.
            if (x.PluginGUID.HasValue != y.PluginGUID.HasValue)
            {
                return false;
            }

            // Both GUIDs are absent here, so the pair is treated as equal.
            if (x.PluginGUID.HasValue == false)
            {
                return true;
            }

            return (x.PluginGUID == y.PluginGUID);
        }

        public int GetHashCode(CustomFieldType obj)
        {
            // The hash of a null Guid? is 0, which is consistent with the both-null case being
            // equal.
            return obj.PluginGUID.GetHashCode();
        }

        #endregion
    }

}
