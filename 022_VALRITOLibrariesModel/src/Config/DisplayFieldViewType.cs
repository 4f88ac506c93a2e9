/*
 * View flags: All (7) sets all three bits; Unknown equals None.
 */
using System;

namespace VALRITO.Libraries.Model.Config
{
    [Flags]
    public enum DisplayFieldViewType
    {
        None,
        LogView = 1,
        MonitorView = 2,
        AvailableFields = 4,
        All = 7,
        Unknown = None
    }
}
