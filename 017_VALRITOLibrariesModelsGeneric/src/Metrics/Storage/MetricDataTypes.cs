namespace VALRITO.Libraries.Models.Generic.Metrics.Storage
{
	/// <summary>
	/// Undefined is 0, so a missing value reads as undefined.
	/// </summary>
	public enum MetricDataTypes
    {
        Undefined = 0,
        Integer,    //Comparable Int32 Value
        Long,       //Comparable Int64 Value
        UnsignedFloat, //https://docs.microsoft.com/en-us/analysis-services/tabular-models/numeric-data-types-ssas-tabular
        Double,     //https://docs.microsoft.com/en-us/analysis-services/tabular-models/numeric-data-types-ssas-tabular
        DateTime,
        String,
        Boolean,
        Decimal     //Max 29 significant digits with 28 decimal places -> https://msdn.microsoft.com/en-us/library/system.decimal.aspx -> https://docs.microsoft.com/en-us/analysis-services/tabular-models/numeric-data-types-ssas-tabular
    };
}
