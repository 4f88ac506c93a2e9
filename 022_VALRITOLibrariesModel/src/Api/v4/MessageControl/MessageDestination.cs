/*
 * Sends one event, by EventId and LogDatabaseId, to a destination described by a DestinationType
 * and one settings slot each for file, MSMQ, ActiveMQ and webhook, plus a comment.
 */
using System;

namespace VALRITO.Libraries.Model.Api.v4.MessageControl
{
	public class MessageDestination
	{
		public Guid EventId { get; set; }
		public int LogDatabaseId { get; set; }
		public MessageDestinationType DestinationType { get; set; }
		public MessageToFile File { get; set; }
		public MessageToMsmq Msmq { get; set; }
		public MessageToActiveMq ActiveMq { get; set; }
		public MessageToWebhook Webhook { get; set; }
		public string Comment { get; set; }
	}
}
