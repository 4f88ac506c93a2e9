/*
 * Abstract base shared by the destination classes, holding the body bytes and their encoding.
 */
using Config = VALRITO.Libraries.Model.Config;
using Interfaces = VALRITO.Libraries.Model.Api.v4.MessageControl.Interfaces;

namespace VALRITO.Libraries.Model.Api.v4.MessageControl
{
	public abstract class MessageToBase : Interfaces.IDestinationBase
	{
		public Config.MessageEncoding MessageEncoding { get; set; }
		public byte[] Body { get; set; }
	}
}
