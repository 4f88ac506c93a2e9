/*
 * Names a data type for search fields, with audit fields; SearchData and SearchFieldConfiguration
 * branch on Name, matching Integer, Long Integer and Real number with 2 decimals exactly and
 * case-sensitively.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable]
    public class SearchFieldDataType
    {
        #region C'tor(s)

        public SearchFieldDataType()
        {

        }

        #endregion

        public int? SearchFieldDataTypeId { get; set; }

        [Required]
        public string Name { get; set; }

        public string Description { get; set; }

        public int DisplayOrder { get; set; }

        public string CreatedBy { get; set; }

        public DateTime Created { get; set; }

        public string ChangedBy { get; set; }

        public DateTime Changed { get; set; }
    }
}
