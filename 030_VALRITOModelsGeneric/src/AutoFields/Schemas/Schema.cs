/*
 * Abstract ISchema base that leaves description, type and property for each subclass to implement.
 */
using VALRITO.Models.Generic.AutoFields.Schemas.Interfaces;

namespace VALRITO.Models.Generic.AutoFields.Schemas
{
    public abstract class Schema : ISchema
    {
        public abstract string description { get; set; }
        public abstract string type { get; set; }

        public abstract string property { get; set; }
    }
}
