/*
 * A list of message destinations with a flag that allows any destination.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Api.v4.MessageControl
{
	public class MessageWrapper
	{
		public bool AllowAnyDestination { get; set; }
		public List<MessageDestination> Destinations { get; set; }
	}
}
