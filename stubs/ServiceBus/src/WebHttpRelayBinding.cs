// Stand-in for Microsoft.ServiceBus.WebHttpRelayBinding of the WindowsAzure.ServiceBus package (not
// served). The real binding listens through an Azure Service Bus relay; this one is the plain
// WebHttpBinding it extends, with the content type mapper the hosts set. No relay is reached.
using System.ServiceModel;

namespace Microsoft.ServiceBus
{
    public class WebHttpRelayBinding : WebHttpBinding
    {
    }
}
