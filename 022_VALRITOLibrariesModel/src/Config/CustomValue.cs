using Newtonsoft.Json;
using VALRITO.Libraries.Model.Validation;
using VALRITO.Libraries.Model.Config.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Services.Common;

namespace VALRITO.Libraries.Model.Config
{

    /// <summary>
    /// Stores a custom value
    /// </summary>
    [Serializable]
    [DataServiceKey("CustomValueId")]
    public class CustomValue : ConfigActiveDeletedItem
    {

        #region Public Properties

        /// <summary>
        /// System set value
        /// </summary>
        public int? CustomValueId { get; set; }

        /// <summary>
        /// Gets or sets the custom value.
        /// </summary>
        /// <value>The custom value.</value>
        [Required]
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Same 1024-character limit as CustomFieldType.WebSite.
        /// </summary>
        [Display(Name = "Web Site")]
        [StringLength(1024)]
        public string WebSite { get; set; }

        /// <summary>
        /// FileBase64 becomes required only when FileChanged is set, so an unchanged file does not
        /// need its content posted again.
        /// </summary>
        [RequiredIf("FileChanged")]
        public string FileBase64 { get; set; }
        public string ContentType { get; set; }
        public byte[] File { get; set; }
        public bool FileChanged { get; set; }

        /// <summary>
        /// The size is set by the system, and it stays null when no file is stored.
        /// </summary>
        public CustomFieldType ValueType { get; set; }
        // System set value
        [DefaultValue(null)]
        public int? Size { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the ItemId value of the EntityItem
        /// </summary>
        /// <returns>An integer value containing the item id</returns>
        /// <remarks>This method must be overridden by the inheriting class</remarks>
        public override int? GetItemId()
        {
            return CustomValueId;
        }

        /// <summary>
        /// Gets the type of Config item this entity item represents
        /// </summary>
        /// <returns>ConfigItemTypes</returns>
        /// <remarks>This method must be overridden by the inheriting class</remarks>
        public override VALRITO.Libraries.Model.Config.Types.ConfigItemTypes GetConfigItemType()
        {
            return VALRITO.Libraries.Model.Config.Types.ConfigItemTypes.CustomValue;
        }

        #endregion

    }

    /// <summary>
    /// Helpers for deciding how a custom value's file content can be shown.
    /// </summary>
    public static class CustomValueExtention
    {
        /// <summary>
        /// This is a public mutable static list, and any change to it affects every caller. Entries
        /// must be lower case because the lookup lowercases the content type before comparing.
        /// </summary>
        public static List<string> imageContentTypes = new List<string> { "image/png", "image/jpeg", "image/gif", "image/bmp" };

        public static bool IsContentTypeWebSafeImage(this CustomValue customValue)
        {
            // A null ContentType gives false. Comparison is case-insensitive, so "Image/PNG"
            // matches.
            return customValue.ContentType != null && imageContentTypes.Contains(customValue.ContentType.ToLower());
        }
    }

    /// <summary>
    /// Compares two CustomValues to determine whether or not they are equal
    /// </summary>
    public class CustomValueComparer : IEqualityComparer<CustomValue>
    {
        #region IEqualityComparer Implementation

        /// <summary>
        /// Matches values by id only; two unsaved values with null ids are equal.
        /// </summary>
        public bool Equals(CustomValue x, CustomValue y)
        {
            if (Object.ReferenceEquals(x, y))
            {
                return true;
            }

            if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
            {
                return false;
            }

            return (x.CustomValueId == y.CustomValueId);
        }

        public int GetHashCode(CustomValue obj)
        {
            return obj.CustomValueId.GetHashCode();
        }
        #endregion
    }

    /// <summary>
    /// Matches custom values by their Value text, ignoring case.
    /// </summary>
    public class CustomValueNameComparer : IEqualityComparer<CustomValue>
    {

        #region IEqualityComparer Implementation

        public bool Equals(CustomValue x, CustomValue y)
        {
            if (Object.ReferenceEquals(x, y))
            {
                return true;
            }

            if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
            {
                return false;
            }

            return (string.Compare(x.Value, y.Value, true) == 0);
        }

        public int GetHashCode(CustomValue obj)
        {
            // The hash ignores case as Equals does, and Value must be non-null.
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Value);
        }

        #endregion
    }

}
