/*
 * Top-level holder for a form: a values object plus an ordered list of schemas that AddSchema
 * appends to in call order.
 */
using System.Collections.Generic;
using VALRITO.Libraries.Models.Generic.AutoFields.Schemas;
using VALRITO.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;

namespace VALRITO.Libraries.Models.Generic.AutoFields
{
    public class AutoFieldsContainer
    {
        public IValues values { get; set; }

        /// <summary>
        /// Starts as an empty list, so AddSchema works without any setup.
        /// </summary>
        public List<ISchema> schema { get; set; } = new List<ISchema>();

        public void AddSchema(ISchema schema)
        {
            this.schema.Add(schema);
        }   
    }
}
