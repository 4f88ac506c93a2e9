/*
 * Contract for an auto-field schema entry exposing property, type and description as plain strings
 * with lowercase names.
 */
using VALRITO.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using VALRITO.Libraries.Models.Generic.AutoFields.Types;

namespace VALRITO.Libraries.Models.Generic.AutoFields.Schemas.Interfaces
{
	public interface ISchema
    {
		//Api Auto fields
		string property { get; set; }
		string type { get; set; }
		string description { get; set; }

    }
}
