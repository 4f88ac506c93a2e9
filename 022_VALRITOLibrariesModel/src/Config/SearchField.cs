/*
 * Holds a search field config item: its nullable id, links, a renaming string of up to 256
 * characters, expressions, a data type and mathematical operators. GetKnownSearchFieldDataType
 * turns the data type's Name into a KnownSearchFieldDataTypes value. GetItemId and
 * GetConfigItemType report the id and the SearchField kind to the StandardItem base.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Services.Common;
using VALRITO.Libraries.Model.Config.Types;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable()]
    [DataServiceKey("SearchFieldId")]
    public class SearchField : Interfaces.StandardItem
    {
        /// <summary>
        /// New search fields start active; IsActive is not declared here, so it comes from the
        /// base.
        /// </summary>
        public SearchField()
        {
            IsActive = true;
        }

        public int? SearchFieldId { get; set; }

        [Display(Name = "Search Field Links")]
        public List<SearchFieldLink> SearchFieldLinks { get; set; }

        [Display(Name = "Artifact Renaming")]
        [StringLength(256)]
        public string ArtifactRenaming { get; set; }
        public IList<SearchFieldExpression> SearchFieldExpressions { get; set; }
        public SearchFieldDataType SearchFieldDataType { get; set; }
        public IList<MathematicalOperator> MathematicalOperators { get; set; }

        /// <summary>
        /// Starts from Text and overwrites it only on an exact, case-sensitive match. A null data
        /// type, a null Name, "integer" in lower case or an unlisted name all come back as Text.
        /// </summary>
        public KnownSearchFieldDataTypes GetKnownSearchFieldDataType()
        {
            KnownSearchFieldDataTypes sfdt = KnownSearchFieldDataTypes.Text;
            if (SearchFieldDataType != null)
            {
                if (string.Compare(SearchFieldDataType.Name, "Text") == 0)
                {
                    sfdt = KnownSearchFieldDataTypes.Text;
                }
                else if (string.Compare(SearchFieldDataType.Name, "Integer") == 0)
                {
                    sfdt = KnownSearchFieldDataTypes.Integer;
                }
                else if (string.Compare(SearchFieldDataType.Name, "Long Integer") == 0)
                {
                    sfdt = KnownSearchFieldDataTypes.LongInteger;
                }
                else if (string.Compare(SearchFieldDataType.Name, "GUID") == 0)
                {
                    sfdt = KnownSearchFieldDataTypes.GUID;
                }
                else if (string.Compare(SearchFieldDataType.Name, "Double") == 0)
                {
                    sfdt = KnownSearchFieldDataTypes.Double;
                }
                else if (string.Compare(SearchFieldDataType.Name, "Real number with 2 decimals") == 0)
                {
                    sfdt = KnownSearchFieldDataTypes.RealNumberWith2Decimals;
                }
                else if (string.Compare(SearchFieldDataType.Name, "Date time with offset") == 0)
                {
                    sfdt = KnownSearchFieldDataTypes.DateTimeWithOffset;
                }
            }
            return sfdt;
        }

        /// <summary>
        /// Returns the nullable SearchFieldId as is, so an item without an id reports null.
        /// </summary>
        public override int? GetItemId()
        {
            return SearchFieldId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.SearchField;
        }
    }
}
