using VALRITO.Models.Generic.AutoFields.Schemas.Interfaces;
using System.Collections.Generic;

namespace VALRITO.Models.Generic.AutoFields
{
    /// <summary>
    /// Form payload pairing values with a schema list; schema must be assigned before AddSchema or
    /// it throws.
    /// </summary>
    public class AutoFieldsContainer
    {
        public VALRITO.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.IValues values { get; set; }
        public List<ISchema> schema { get; set; }

        public void AddSchema(ISchema schema)
        {
            this.schema.Add(schema);
        }
    }
}
