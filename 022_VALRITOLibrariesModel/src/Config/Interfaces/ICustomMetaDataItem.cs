/*
 * Config item with custom metadata list and a method naming its repository type.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Config.Interfaces
{
    public interface ICustomMetaDataItem : IConfigItem
    {
        List<CustomMetaData> CustomMetaDatas { get; set; }
        CustomMetaDataRepositoryTypes GetCustomMetaDataRepositoryType();
    }
}
