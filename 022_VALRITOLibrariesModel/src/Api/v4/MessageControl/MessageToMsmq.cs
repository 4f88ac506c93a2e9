/*
 * MSMQ destination settings: message label, destination queue and whether the send is
 * transactional.
 */
using Interfaces = VALRITO.Libraries.Model.Api.v4.MessageControl.Interfaces;

namespace VALRITO.Libraries.Model.Api.v4.MessageControl
{
	public class MessageToMsmq : MessageToBase, Interfaces.IDestinationMsmq
	{
		public string Label { get; set; }
		public string Destination { get; set; }
		public bool Transactional { get; set; }
	}
}
