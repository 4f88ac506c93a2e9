/*
 * Category is a monitor item keyed by a nullable CategoryId, linked to one MonitorAgent and a list
 * of Articles, and it reports Category as its config item type. Two equality comparers match
 * categories in different ways: one by monitor agent id plus name ignoring case, the other by
 * exact name and description. Both treat a reference-equal pair as equal and a pair with exactly
 * one null as unequal.
 */
using VALRITO.Libraries.Model.Config.Interfaces;
using System;
using System.Collections.Generic;
using System.Data.Services.Common;

namespace VALRITO.Libraries.Model.Config
{
    /// <summary>
    /// Stores a category
    /// </summary>
    [Serializable]
    [DataServiceKey("CategoryId")]
    public class Category : MonitorItem
    {

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public Category()
        {
        }

        #endregion

        #region Public Properties

        public int? CategoryId { get; set; }

        public MonitorAgent MonitorAgent { get; set; }

        public List<Article> Articles { get; set; }

        #endregion

        #region Public Methods

        public override Types.ConfigItemTypes GetConfigItemType()
        {
            return Types.ConfigItemTypes.Category;
        }

        #endregion

    }

    public class CategoryNameMonitorAgentComparer : IEqualityComparer<Category>
    {

        #region IEqualityComparer Implementation

        public bool Equals(Category x, Category y)
        {
            if (Object.ReferenceEquals(x, y))
            {
                return true;
            }

            if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
            {
                return false;
            }

            // Both categories need a MonitorAgent; categories with the same name under different
            // agents never match.
            if (x.MonitorAgent.MonitorAgentId != y.MonitorAgent.MonitorAgentId)
            {
                return false;
            }

            return (string.Compare(x.Name, y.Name, true) == 0);
        }

        public int GetHashCode(Category obj)
        {
            // Hashes only Name, ignoring case, which fits Equals because matching categories have
            // names that differ at most in case.
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Name);
        }

        #endregion
    }

    public class CategoryDataComparer : IEqualityComparer<Category>
    {

        #region IEqualityComparer Implementation

        public bool Equals(Category x, Category y)
        {
            if (Object.ReferenceEquals(x, y))
            {
                return true;
            }

            if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
            {
                return false;
            }

            // Case-sensitive, so "Orders" and "orders" differ; two null names compare as equal.
            if (string.Compare(x.Name, y.Name, false) != 0)
            {
                return false;
            }

            if (string.Compare(x.Description, y.Description, false) != 0)
            {
                return false;
            }

            return true;
        }

        public int GetHashCode(Category obj)
        {
            // Name must not be null; leaving Description out of the hash is allowed, since equal
            // items still share a Name.
            return obj.Name.GetHashCode();
        }

        #endregion
    }
}
