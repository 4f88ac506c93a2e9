using VALRITO.Libraries.Model.Config.Types;
using VALRITO.Libraries.Model.Config.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Services.Common;

namespace VALRITO.Libraries.Model.Config
{
    /// <summary>
    /// Stores custom meta data
    /// </summary>
    [Serializable]
    [DataServiceKey("CustomMetaDataId")]
    public class CustomMetaData : StandardItem
    {

        #region Public Properties

        /// <summary>
        /// System set value
        /// </summary>
        public int? CustomMetaDataId { get; set; }
        /// <summary>
        /// System set value
        /// </summary>
        public CustomMetaDataRepositoryTypes RepositoryTypes { get; set; }
        /// <summary>
        /// System set value
        /// </summary>
        public CustomMetaDataRepositoryTypes RepositoryTypesRequired { get; set; }
        /// <summary>
        /// System set value
        /// </summary>
        public CustomMetaDataType DataType { get; set; }

        /// <summary>
        /// Gets or sets the CustomValues of the Custom Field
        /// </summary>
        public List<CustomValue> CustomValues { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the ItemId value of the EntityItem
        /// </summary>
        /// <returns>An integer value containing the item id</returns>
        /// <remarks>This method must be overridden by the inheriting class</remarks>
        public override int? GetItemId()
        {
            // Null until the meta data item is saved.
            return CustomMetaDataId;
        }

        /// <summary>
        /// Gets the type of Config item this entity item represents
        /// </summary>
        /// <returns>ConfigItemTypes</returns>
        /// <remarks>This method must be overridden by the inheriting class</remarks>
        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.CustomMetaData;
        }
        #endregion

    }

    /// <summary>
    /// A single filter condition on one custom meta data item. Group collects conditions that
    /// belong together.
    /// </summary>
    [Serializable]
    public class CustomMetaDataFilter
    {
        public int CustomMetaDataId { get; set; }
        public int Group { get; set; }
        public CustomMetaDataFilterOptions Options { get; set; }
        /// <summary>
        /// Defaults to an empty string so consumers never see a null Value unless one is assigned
        /// explicitly.
        /// </summary>
        public string Value { get; set; } = string.Empty;

    }

    /// <summary>
    /// Lists the custom meta data items used by one repository item, identified by Id and
    /// RepositoryType.
    /// </summary>
    [Serializable]
    public class CustomMetaDataUses
    {
        public int Id { get; set; }
        public CustomMetaDataRepositoryTypes RepositoryType { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsDeleted { get; set; }
        public List<CustomMetaData> CustomMetaDatas { get; set; }
    }

}
