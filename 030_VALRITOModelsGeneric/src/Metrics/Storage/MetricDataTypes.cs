namespace VALRITO.Models.Generic.Metrics.Storage
{
  /// <summary>
  /// Note that the enum keys are saved as String in Azure KeyVault (hardcoded values)
  /// 
  /// DO NOT modify Enum Key values since it will break functionaliy in Gallerel.
  /// </summary>
  public enum MetricDataTypes
  {
    /// <summary>
    /// Undefined is 0 and the value of any unset field. Because implicit numbering follows
    /// declaration order, new members belong at the end so existing numbers stay unchanged.
    /// </summary>
    Undefined,
    /// <summary>
    /// Integer (up to 2,147,483,647)
    /// </summary>
    Integer,

    /// <summary>
    /// Long (up to 9,223,372,036,854,775,807)
    /// </summary>
    Long,

    /// <summary>
    /// SQL float(23) - DataType is equal to UnsignedFloat
    /// </summary>
    UnsignedFloat,

    /// <summary>
    /// SQL float(53)
    /// </summary>
    Double,

    /// <summary>
    /// Typically used for last_import
    /// </summary>
    DateTime,

    /// <summary>
    /// Mostly used for rolling Json data.
    /// </summary>
    String,

    /// <summary>
    /// Comparing two metrics, then get bools as result.
    /// </summary>
    Boolean,

    /// <summary>
    /// Commonly used to compare two metric averages etc.
    /// </summary>
    Decimal
  }
}
