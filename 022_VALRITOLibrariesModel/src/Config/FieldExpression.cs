/*
 * FieldExpression ties a search field configuration to a logical operator, a mathematical operator
 * and a text value, and FilterId is its key. FieldExpressionComparer matches expressions by that
 * id only.
 */
using System;
using System.Collections.Generic;
using System.Data.Services.Common;

namespace VALRITO.Libraries.Model.Config
{
    /// <summary>
    /// Stores a field expression
    /// </summary>
    [Serializable]
    [DataServiceKey("FilterId")]
    public class FieldExpression
    {
        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public FieldExpression()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// A plain int, so it is 0 until set; DataServiceKey names it as the key.
        /// </summary>
        public int FilterId { get; set; }
        /// <summary>
        /// Navigational link to the searchField
        /// </summary>
        public SearchFieldConfiguration SearchField { get; set; }

        public LogicalOperator LogicOperator { get; set; }
        public MathematicalOperator MathOperator { get; set; }
        public string Value { get; set; }
        #endregion
    }

    public class FieldExpressionComparer : IEqualityComparer<FieldExpression>
    {

        #region IEqualityComparer Implementation

        public bool Equals(FieldExpression x, FieldExpression y)
        {
            if (Object.ReferenceEquals(x, y))
            {
                return true;
            }

            if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
            {
                return false;
            }

            // Two expressions that both still hold the default id 0 compare equal.
            return (x.FilterId == y.FilterId);
        }

        public int GetHashCode(FieldExpression obj)
        {
            // Consistent with Equals: equal ids give equal hashes.
            return obj.FilterId.GetHashCode();
        }

        #endregion

    }

}
