namespace VALRITO.Libraries.Models.Generic.Mustache.Fields
{
	/// <summary>
	/// Field kinds for templates; separate from the form FieldType.
	/// </summary>
	public enum FieldType
	{
		Object,
		Bool,
		Int,
		String
	}
}
