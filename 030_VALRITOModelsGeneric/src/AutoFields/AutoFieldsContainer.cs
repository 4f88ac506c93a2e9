using VALRITO.Models.Generic.AutoFields.Schemas.Interfaces;
using System.Collections.Generic;

namespace VALRITO.Models.Generic.AutoFields
{
    /// <summary>
    /// Form payload pairing values with a schema list, which starts empty.
    /// </summary>
    public class AutoFieldsContainer
    {
        public VALRITO.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.IValues values { get; set; }
        public List<ISchema> schema { get; set; } = new List<ISchema>();

        public void AddSchema(ISchema schema)
        {
            this.schema.Add(schema);
        }
    }
}
