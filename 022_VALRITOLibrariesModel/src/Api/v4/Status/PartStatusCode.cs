/*
 * Flag status codes; UNAVAILABLE (20) and CONNECTION_ERROR (36) both include the ERROR bit 4.
 */
using System;

namespace VALRITO.Libraries.Model.Api.v4.Status
{
    [Flags]
    public enum PartStatusCode
    {
        NOTHING_TO_MONITOR = -1,
        OK = 0,
        INFORMATION = 1 << 0,
        WARNING = 1 << 1,
        ERROR = 1 << 2,
        CRITICAL = 1 << 3,
        UNAVAILABLE = 20,
        CONNECTION_ERROR = 36
    }
}
