using VALRITO.Libraries.Model.Config.Types;
using VALRITO.Libraries.Model.Config.Interfaces;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using System.Data.Services.Common;

namespace VALRITO.Libraries.Model.Config
{
    /// <summary>
    /// Exactly one of the source references below is normally set, according to DisplayFieldType.
    /// </summary>
    [Serializable]
    public class DisplayField : StandardItem
    {
        public int? DisplayFieldId { get; set; }

        public DisplayFieldType DisplayFieldType { get; set; }
        
        public SearchField SearchField { get; set; }
        public EventDetail EventDetail { get; set; }
        public EventComment EventComment { get; set; }
        public Repository Repository { get; set; }
        public ResourceDetail ResourceDetail { get; set; }
        public ResourceDynamicValue ResourceDynamicValue { get; set; }

        /// <summary>
        /// Position of the field within its configuration.
        /// </summary>
        public int Order { get; set; }

        [Display(Name = "Artifact Renaming")]
        [StringLength(256)]
        public string ArtifactRenaming { get; set; }

        /// <summary>
        /// Gets the ItemId value of the RepositoryItem
        /// </summary>
        /// <returns>An integer value containing the item id</returns>
        /// <remarks>This method must be overridden by the inheriting class</remarks>
        public override int? GetItemId()
        {
            return DisplayFieldId;
        }

        /// <summary>
        /// Gets the type of Config item this entity item represents
        /// </summary>
        /// <returns>ConfigItemTypes</returns>
        /// <remarks>This method must be overridden by the inheriting class</remarks>
        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.DisplayField;
        }
    }

    /// <summary>
    /// Marked as an error, so any use fails to compile and callers must switch to
    /// DisplayField_Id_Comparer.
    /// </summary>
    [Obsolete("Use DisplayField_Id_Comparer instead", true)]
    public class DisplayFieldComparer : Comparers.DisplayField_Id_Comparer
    {
    }

}
