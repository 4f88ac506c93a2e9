/*
 * A context entry: a string key with a value of any type.
 */
namespace VALRITO.Libraries.Model.Api.v4.MessageControl
{
	public class MessageContext
	{
		public string Key { get; set; }
		public object Value { get; set; }
	}
}
