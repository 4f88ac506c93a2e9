/*
 * Abstract base for every form schema node; each subclass supplies its own description, type name
 * and bound property.
 */
using Newtonsoft.Json;
using VALRITO.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;

namespace VALRITO.Libraries.Models.Generic.AutoFields.Schemas
{
    public abstract class Schema : ISchema
    {
        public abstract string description { get; set; }

        public abstract string type { get; set; }

        public abstract string property { get; set; }
    }
}
