/*
 * CustomField is a standard item keyed by a nullable CustomFieldId, holding its value type, a
 * single-value flag and its list of custom values. Three equality comparers let collections match
 * fields either by id or by name ignoring case, and the two name comparers behave identically.
 * Each one treats the same reference as equal and a pair with exactly one null as unequal.
 */
using VALRITO.Libraries.Model.Config.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Services.Common;

namespace VALRITO.Libraries.Model.Config
{
    /// <summary>
    /// Stores a custom field
    /// </summary>
    [Serializable]
    [DataServiceKey("CustomFieldId")]
    public class CustomField : StandardItem
    {

        #region Public Properties
        /// <summary>
        /// System set value
        /// </summary>
        public int? CustomFieldId { get; set; }
        /// <summary>
        /// System set value
        /// </summary>
        public CustomFieldType ValueType { get; set; }

        /// <summary>
        /// Defines if the field should only have one value
        /// </summary>
        [DefaultValue(false)]
        public bool SingleValue { get; set; }

        /// <summary>
        /// Gets or sets the CustomValues of the Custom Field
        /// </summary>
        public IList<CustomValue> CustomValues { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Exposes CustomFieldId as the base item id, so callers holding the base type get this
        /// field's key.
        /// </summary>
        public override int? GetItemId()
        {
            return CustomFieldId;
        }

        public override Types.ConfigItemTypes GetConfigItemType()
        {
            return VALRITO.Libraries.Model.Config.Types.ConfigItemTypes.CustomField;
        }

        #endregion

    }

    public class CustomFieldComparer : IEqualityComparer<CustomField>
    {
        #region IEqualityComparer Implementation

        public bool Equals(CustomField x, CustomField y)
        {
            if (Object.ReferenceEquals(x, y))
            {
                return true;
            }

            if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
            {
                return false;
            }

            // This is a lifted comparison on int?, so two fields with no id both compare equal,
            // while a null and a number do not.
            return (x.CustomFieldId == y.CustomFieldId);
        }

        public int GetHashCode(CustomField obj)
        {
            // A null id hashes to 0, which matches the case where Equals treats two fields without
            // ids as equal.
            return obj.CustomFieldId.GetHashCode();
        }
        #endregion
    }

    public class CustomFieldNameComparer : IEqualityComparer<CustomField>
    {

        #region IEqualityComparer Implementation

        public bool Equals(CustomField x, CustomField y)
        {
            if (Object.ReferenceEquals(x, y))
            {
                return true;
            }

            if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
            {
                return false;
            }

            // Compares names ignoring case in the current culture, so "Status" matches "STATUS".
            return (string.Compare(x.Name, y.Name, true) == 0);
        }

        public int GetHashCode(CustomField obj)
        {
            // The hash ignores case, as Equals does, so "Abc" and "abc" share a bucket.
            // Name must not be null.
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Name);
        }

        #endregion
    }

    public class CustomField_NameComparer : IEqualityComparer<CustomField>
    {

        #region IEqualityComparer Implementation

        public bool Equals(CustomField x, CustomField y)
        {
            if (Object.ReferenceEquals(x, y))
            {
                return true;
            }

            if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
            {
                return false;
            }

            // Same rule as CustomFieldNameComparer: a case-insensitive name match.
            return (string.Compare(x.Name, y.Name, true) == 0);
        }

        public int GetHashCode(CustomField obj)
        {
            // Name must not be null, or hashing throws.
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Name);
        }

        #endregion
    }

}
