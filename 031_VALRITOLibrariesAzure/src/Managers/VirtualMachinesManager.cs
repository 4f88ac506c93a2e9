/*
 * Reads virtual machines and sends power actions to them within the subscription and resource
 * group fixed at construction. Each path joins the base class's _subscriptionId and _resourceGroup
 * with the Microsoft.Compute provider segment, and every call uses the same API version constant.
 * Reads go through the inherited Get and GetList helpers. Restart, Start and PowerOff post
 * directly through the connection's Managment client and report only whether the status was 200 or
 * 202.
 */
using System.Collections.Generic;
using System.Net;
using VALRITO.Libraries.Azure.Connections.Interfaces;
using VALRITO.Libraries.Azure.Models;
using VALRITO.Libraries.Azure.Models.VirtualMachines;

namespace VALRITO.Libraries.Azure.Managers
{
    public class VirtualMachinesManager : _BaseResourceManager
    {
        public VirtualMachinesManager(IAzureApiConnection azureConnectionManager, string subscriptionId, string resourceGroup, string subscriptionName) :
            base(azureConnectionManager, subscriptionId, resourceGroup, subscriptionName)
        {
        }


        public VirtualMachine Get(string vmName)
        {
            // For subscription s1, group rg1 and VM web1, the path is
            // subscriptions/s1/resourceGroups/rg1/providers/Microsoft.Compute/virtualMachines/web1.
            return Get<VirtualMachine>("subscriptions/" + _subscriptionId + "/resourceGroups/" + _resourceGroup + "/providers/Microsoft.Compute/virtualMachines/" + vmName, ApiVersion.V_2022_08_01);
        }

        public List<VirtualMachine> GetAll()
        {
            // This is the same path as Get without the VM name, so it covers only the VMs in this
            // resource group.
            return GetList<VirtualMachine>("subscriptions/" + _subscriptionId + "/resourceGroups/" + _resourceGroup + "/providers/Microsoft.Compute/virtualMachines", ApiVersion.V_2022_08_01);
        }

        /// <summary>
        /// A 200 response, or 202 when the service accepts the action to run on, returns true. Any
        /// other status code returns false.
        /// </summary>
        public bool Restart(string vmName)
        {
            return _azureApiConnection.Managment.HttpPost("subscriptions/" + _subscriptionId + "/resourceGroups/" + _resourceGroup + "/providers/Microsoft.Compute/virtualMachines/" + vmName + "/restart", ApiVersion.V_2022_08_01).StatusCode is HttpStatusCode.OK or HttpStatusCode.Accepted;
        }

        public bool Start(string vmName)
        {
            // Only the status code is read, and the response content is dropped, so every other
            // status gives false and callers cannot tell one failure from another.
            return _azureApiConnection.Managment.HttpPost("subscriptions/" + _subscriptionId + "/resourceGroups/" + _resourceGroup + "/providers/Microsoft.Compute/virtualMachines/" + vmName + "/start", ApiVersion.V_2022_08_01).StatusCode is HttpStatusCode.OK or HttpStatusCode.Accepted;
        }

        /// <summary>
        /// Same status rule as Restart: 200 and 202 count as success.
        /// </summary>
        public bool PowerOff(string vmName)
        {
            return _azureApiConnection.Managment.HttpPost("subscriptions/" + _subscriptionId + "/resourceGroups/" + _resourceGroup + "/providers/Microsoft.Compute/virtualMachines/" + vmName + "/powerOff", ApiVersion.V_2022_08_01).StatusCode is HttpStatusCode.OK or HttpStatusCode.Accepted;
        }
    }
}
