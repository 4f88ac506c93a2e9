/*
 * Config items report their item type and a nullable id.
 */
using VALRITO.Libraries.Model.Config.Types;
using System;

namespace VALRITO.Libraries.Model.Config.Interfaces
{
    public interface IConfigItem
    {
        ConfigItemTypes GetConfigItemType();
        Nullable<int> GetItemId();
    }
}
