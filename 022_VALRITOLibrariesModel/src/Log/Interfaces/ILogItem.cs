/*
 * Each log item reports its LogItemTypes kind and a Guid id that may be null.
 */
using VALRITO.Libraries.Model.Log.Types;
using System;

namespace VALRITO.Libraries.Model.Log.Interfaces
{
    public interface ILogItem
    {
        LogItemTypes GetLogItemType();

        Nullable<Guid> GetItemId();
    }
}
