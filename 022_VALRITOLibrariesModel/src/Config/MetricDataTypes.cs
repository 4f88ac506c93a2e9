namespace VALRITO.Libraries.Model.Config
{
    /// <summary> 
    /// Datatypes that is defined in the database in table LogDatabase.SPLogDataType
    /// </summary>
    public enum MetricDataTypes
    {
        /// <summary>
        /// Undefined is 0, the value when unset.
        /// </summary>
        Undefined = 0,
        Integer = 1,
        Long = 2,
        UnsignedFloat = 3,
        Double = 4,
        DateTime = 5,
        String = 6,
        Boolean = 7,
        Decimal = 8
    }
}
