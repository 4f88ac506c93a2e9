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
        BitwiseInteger = 8,

        /// <summary>
        /// The SQL type names the searches use for the types above.
        /// </summary>
        NVarChar = Text,
        Int = Integer,
        Int32 = Integer,
        BigInt = LongInteger,
        Decimal = RealNumberWith2Decimals,
        UniqueIdentifierOrGuid = GUID,
        Float = Double,
        DateTimeOffset = DateTimeWithOffset,
        SecurityMask = BitwiseInteger,

        /// <summary>
        /// Compared by the monitor search; no field reports these yet.
        /// </summary>
        Bit = 9,
        WideWWNSmallWideID = 10
    }
}
