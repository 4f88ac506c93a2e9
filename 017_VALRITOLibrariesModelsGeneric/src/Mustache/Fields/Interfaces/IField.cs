/*
 * Contract for a Mustache template field with name, description and type strings.
 */
namespace VALRITO.Libraries.Models.Generic.Mustache.Fields.Interfaces
{
	public interface IField
    {
        string Name { get; set; }
        string Description { get; set; }
        string Type { get; set; }
    }
}
