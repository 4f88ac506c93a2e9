using System;

namespace VALRITO.Libraries.Models.Generic.Mustache.Fields
{
    /// <summary>
    /// Member order sets the numeric values, and Object must stay first as the fallback.
    /// </summary>
    public enum FieldType
    {
        Object,
        Array,
        String,
        Int,
        Integer,
        Long,
        DateTime,
        Boolean,
        Guid,
        Decimal,
        Double
    }
}
