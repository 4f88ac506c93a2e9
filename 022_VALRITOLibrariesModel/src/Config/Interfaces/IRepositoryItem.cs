/*
 * Repository item combining custom metadata with standard fields, plus custom fields and
 * repository type.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Config.Interfaces
{
    public interface IRepositoryItem : ICustomMetaDataItem, IStandardItem
    {
        string ArtifactRenaming { get; set; }
        List<CustomField> CustomFields { get; set; }

        RepositoryTypes GetItemType();
    }
}
