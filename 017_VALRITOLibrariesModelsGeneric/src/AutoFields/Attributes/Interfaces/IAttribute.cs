/*
 * Empty base class that the field attribute types derive from as their common type.
 */
namespace VALRITO.Libraries.Models.Generic.AutoFields.Attributes.Interfaces
{
	public class IAttribute
	{
	}
}
