/*
 * ActiveMQ destination settings: connection string, destination name and type, correlation id,
 * context entries and optional basic authentication credentials, on top of the encoding and body
 * inherited from MessageToBase.
 */
using System.Collections.Generic;
using VALRITO.Libraries.Model.Api.v4.MessageControl.Interfaces;
namespace VALRITO.Libraries.Model.Api.v4.MessageControl
{
	public class MessageToActiveMq : MessageToBase, IDestinationActiveMq, IBasicAuthentication
	{
		public List<MessageContext> Context { get; set; }
		public string ConnectionString { get; set; }
		public string Destination { get; set; }
		public string CorrelationId { get; set; }
		public ActiveMqDestinationType DestinationType { get; set; }
		public bool EnabledBasicAuthentication { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
	}
}
