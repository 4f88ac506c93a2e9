/*
 * Operating system choice; NULL comes last, so a default OS value is Linux, not NULL.
 */
using Newtonsoft.Json;

using VALRITO.Libraries.Api;
using VALRITO.Libraries.Common.Extentions;
using VALRITO.Libraries.Azure.Utilities;
using VALRITO.Libraries.Azure.Models.Base;

namespace VALRITO.Libraries.Azure.Models.VirtualMachinesClassic
{
    public enum OS
    {
        Linux,
        Windows, 
        NULL, 
    }
}
