/*
 * Webhook destination settings: target Uri, context entries and a SecureWebhook flag, plus the
 * inherited body and encoding.
 */
using System.Collections.Generic;
using Interfaces = VALRITO.Libraries.Model.Api.v4.MessageControl.Interfaces;

namespace VALRITO.Libraries.Model.Api.v4.MessageControl
{
	public class MessageToWebhook : MessageToBase, Interfaces.IDestinationWebhook
	{
		public List<MessageContext> Context { get; set; }
		public string Uri { get; set; }
		public bool SecureWebhook { get; set; }
	}
}
