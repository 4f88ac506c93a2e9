/*
 * File destination settings: file name, folder path and whether an existing file may be
 * overwritten.
 */
using Interfaces = VALRITO.Libraries.Model.Api.v4.MessageControl.Interfaces;

namespace VALRITO.Libraries.Model.Api.v4.MessageControl
{
	public class MessageToFile : MessageToBase, Interfaces.IDestinationFile
	{
		public string Filename { get; set; }
		public string Path { get; set; }
		public bool Overwrite { get; set; }
	}
}
