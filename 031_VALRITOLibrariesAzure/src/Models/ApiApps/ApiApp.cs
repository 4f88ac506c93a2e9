/*
 * An Azure resource model with no members beyond those it inherits.
 */
using VALRITO.Libraries.Azure.Models.Base;

namespace VALRITO.Libraries.Azure.Models.ApiApps
{
    public class ApiApp: AzureResource
    {
    }
}
