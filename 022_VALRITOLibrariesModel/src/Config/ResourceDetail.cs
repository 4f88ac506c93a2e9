using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Services.Common;

using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;

namespace VALRITO.Libraries.Model.Config
{
    /// <summary>
    /// Property of a resource
    /// </summary>
    [Serializable]
    [DataServiceKey("ResourceDetailId")]
    public class ResourceDetail : ConfigActiveDeletedItem
    {
        public ResourceDetail() { }

        public Int32 ResourceDetailId{ get; set; }

        /// <summary>
        /// Name
        /// </summary>
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// Display Name
        /// </summary>
        [Required]
        public string DisplayName { get; set; }

        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Data type of the resource detail
        /// </summary>
        public SearchFieldDataType SearchFieldDataType { get; set; }

        /// <summary>
        /// List of mathematical operator that are applicable for use with the parameter. 
        /// </summary>
        public List<MathematicalOperator> MathematicalOperators { get; set; }

        /// <summary>
        /// Get the known search data type
        /// </summary>
        /// <returns>Known search data type</returns>
        public KnownSearchFieldDataTypes GetKnownSearchFieldDataType()
        {
            // StatusCode and ErrorCode are numeric; every other name, known or not, is treated as
            // text.
            switch (this.Name)
            {
                case "StatusCode":
                case "ErrorCode":
                    return KnownSearchFieldDataTypes.Integer;

                case "Name":
                case "LogText":
                case "Description":
                    return KnownSearchFieldDataTypes.Text;

                default:
                    return KnownSearchFieldDataTypes.Text;
            }
        }

        public override int? GetItemId()
        {
            return this.ResourceDetailId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.ResourceDetail;
        }
    }
}
