/*
 * File formats, either raw or ZIP, numbered 0 and 1.
 */
namespace VALRITO.Libraries.Models.Generic.File
{
	public enum FileFormat
	{
		RAW = 0,
        ZIP = 1
	}

}
