/*
 * Gives resource group properties their own type but adds nothing to the base it inherits.
 */
using VALRITO.Libraries.Azure.Models.Base;
using Newtonsoft.Json;

namespace VALRITO.Libraries.Azure.Models.Subscriptions
{
    public class ResourceGroupProperties : ProvisioningStateProperties
    {
        
    }
}
