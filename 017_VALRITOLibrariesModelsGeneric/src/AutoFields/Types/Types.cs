/*
 * Enumerates the auto-field input kinds and container layouts, with lowercase member names.
 */
namespace VALRITO.Libraries.Models.Generic.AutoFields.Types
{
	public enum FieldType
    {
		text, 
		number, 
		checkbox,
        repeat,
        textarea,
        codemirror,
        select,
        password
    }

    public enum ContainerType
    {
        tab,
        accordion
    }
}
