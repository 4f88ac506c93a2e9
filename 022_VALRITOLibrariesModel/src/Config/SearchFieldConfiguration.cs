/*
 * Describes one search field as used in a particular search: the field, its comparison operator,
 * the value, the AND or OR operator that links it to the next condition, and whether it is a
 * restriction or a plain filter. SearchData reads these objects to write its T-SQL text, so
 * Operator, GroupOperator and SearchValue go straight into that text. The SearchValue getter
 * checks the stored value against the field's data type on every read.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable]
    public class SearchFieldConfiguration
    {
        /// <summary>
        /// Raw value as set; only the SearchValue getter interprets it.
        /// </summary>
        private string _searchFieldValue;

        public SearchFieldConfiguration()
        {
            
        }
        /// <summary>
        /// Copies the deleted flag from the field at construction, so later changes to the field
        /// don't reach it; the field must not be null.
        /// </summary>
        public SearchFieldConfiguration(SearchField searchField, bool isRestriction)
        {
            SearchField = searchField;
            IsRestriction = isRestriction;
            IsDeleted = searchField.IsDeleted;
        }

        /// <summary>
        /// Only RestrictionType.Restricted sets IsRestriction; every other value makes the item a
        /// filter.
        /// </summary>
        public SearchFieldConfiguration(SearchField searchField, RestrictionType restrictionType)
        {
            SearchField = searchField;
            if (restrictionType == RestrictionType.Restricted)
            {
                IsRestriction = true;
            }
            else
            {
                IsRestriction = false;
            }
            IsDeleted = searchField.IsDeleted;
        }

        /// <summary>
        /// The search field configuration of 'search fields' that the Attribute Search 
        /// should be constrained by.
        /// </summary>
        public SearchField SearchField { get; set; }

        /// <summary>
        /// The operator of the 'search field'
        /// </summary>
        public string Operator { get; set; }

        /// <summary>
        /// The operator of the 'search field'
        /// </summary>
        public int OperatorId { get; set; }

        /// <summary>
        /// If the configured search should include a 'SearchValue', 
        /// it works as a value starting constraint, (indicated by ')
        /// </summary>
        public bool LeftParenthesis { get; set; }

        /// <summary>
        /// If the configured search should include a 'SearchValue', 
        /// it works as a value ending constraint, (indicated by ')
        /// </summary>
        public bool RightParenthesis { get; set; }

        /// <summary>
        /// The logical operator OR or AND to use for this item
        /// </summary>
        public string GroupOperator { get; set; }

        /// <summary>
        /// If the 'GroupExpressionRelation' is selected, 
        /// this indicates the operator selected.
        /// </summary>
        public int GroupOperatorId { get; set; }

        /// <summary>
        /// If the value of this search field is a value and not a comparison, this member 
        /// contain the specified value to use in the search. 
        /// Note, if the search field is configured to have no state (when to use value), 
        /// this member will always be NULL.
        /// </summary>
        public string SearchValue
        {
            get
            {
                // With no field or no data type, the raw value is returned and null becomes an
                // empty string.
                if (SearchField != null && SearchField.SearchFieldDataType != null)
                {
                    if (string.Compare(SearchField.SearchFieldDataType.Name, "Integer") == 0)
                    {
                        // For the three numeric type names, a blank or whitespace value reads as
                        // null, a value that parses is returned as stored text, and anything else
                        // throws ArithmeticException on every read: 42 on an Integer field returns
                        // 42, abc throws.
                        if (string.IsNullOrWhiteSpace(_searchFieldValue))
                        {
                            return null;
                        }

                        if (int.TryParse(_searchFieldValue, out var result))
                        {
                            return _searchFieldValue;
                        }

                        throw new ArithmeticException("Search Field value is expected to be a integer but the value '" + _searchFieldValue + "' is not a integer");
                    }
                    if (string.Compare(SearchField.SearchFieldDataType.Name, "Long Integer") == 0)
                    {
                        if (string.IsNullOrWhiteSpace(_searchFieldValue))
                        {
                            return null;
                        }

                        // A value beyond the int range but within long passes here, such as
                        // 3000000000.
                        if (long.TryParse(_searchFieldValue, out var result))
                        {
                            return _searchFieldValue;
                        }

                        throw new ArithmeticException("Search Field value is expected to be a long integer but the value '" + _searchFieldValue + "' is not a long integer");
                    }
                    if (string.Compare(SearchField.SearchFieldDataType.Name, "Real number with 2 decimals") == 0)
                    {
                        if (string.IsNullOrWhiteSpace(_searchFieldValue))
                        {
                            return null;
                        }

                        // float.TryParse here uses the current culture, while the null replacement
                        // in SearchData parses with the invariant culture; the number of decimals
                        // is not checked.
                        if (float.TryParse(_searchFieldValue, out var result))
                        {
                            return _searchFieldValue;
                        }

                        throw new ArithmeticException("Search Field value is expected to be a real number with 2 decimals but the value '" + _searchFieldValue + "' is not a real number with 2 decimals");
                    }

                    // Non-numeric types never return null: a null value reads as an empty string.
                    return _searchFieldValue ?? string.Empty;
                }

                return _searchFieldValue ?? string.Empty;
            }
            // The setter stores any value without checks, so an invalid value only shows up when
            // the getter is read.
            set => _searchFieldValue = value;
        }

        /// <summary>
        /// True if the SearchField is a Attribute Search Field Restriction,
        /// false if it's an Attribute Search Field filter.
        /// </summary>
        public bool IsRestriction { get; set; }

        /// <summary>
        /// Indicates if the search field has been deleted
        /// </summary>
        public bool IsDeleted { get; set; }

        /// <summary>
        /// The name for the SearchField item
        /// </summary>
        public string Name { get { return SearchField.Name; } }

        /// <summary>
        /// A description used as an artifact that defines how the search field is 
        /// referenced when presented in the Itinerary. The string set here can 
        /// be overridden in SearchDataEvent.SearchData.
        /// </summary>
        [Display(Name = "Artifact Renaming")]
        [StringLength(256)]
        public string ArtifactRenaming { get { return SearchField.ArtifactRenaming; } }
    }
}
