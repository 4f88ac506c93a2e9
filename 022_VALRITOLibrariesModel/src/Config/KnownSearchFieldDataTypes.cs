using System;

namespace VALRITO.Libraries.Model.Config
{
    /// <summary> 
    /// Datatypes that is defined in the database in table LogDatabase.SPLogDataType
    /// </summary>
    public enum KnownSearchFieldDataTypes
    {
        /// <summary>
        /// Starts at 1, so 0 is not a defined data type.
        /// </summary>
        Text = 1,
        Integer = 2,
        LongInteger = 3,
        RealNumberWith2Decimals = 4,
        GUID = 5,
        Double = 6,
        DateTimeWithOffset = 7,
        /// <summary>
        /// BitwiseInteger holds flag-style integer values.
        /// </summary>
        BitwiseInteger = 8
    }
}
