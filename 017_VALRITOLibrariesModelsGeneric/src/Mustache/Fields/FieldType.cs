using System;

namespace VALRITO.Libraries.Models.Generic.Mustache.Fields
{
    /// <summary>
    /// Field kinds for templates; separate from the form FieldType.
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
        Double,
        Bool
    }
}
