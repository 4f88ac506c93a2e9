/*
 * Search field state bits; each member is a distinct power of two, so states combine.
 */
using System;

namespace VALRITO.Libraries.Model.Api.v4.FlowEventDetails
{
    [Flags]
    public enum FlowEventDetailsSearchFieldState
    {
        OK = 1,
        Warning = 2,
        Error = 4,
        Processed = 8,
        Global = 16,
        Optional = 32,
        Hidden = 64,
        HiddenForcedVisible = 128
    }
}
