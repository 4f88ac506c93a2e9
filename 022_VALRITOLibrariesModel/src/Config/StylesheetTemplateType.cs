namespace VALRITO.Libraries.Model.Config
{
    /// <summary>
    /// The stylesheet variant.
    /// </summary>
    public enum StylesheetTemplateType : byte
    {
        /// <summary>
        /// XSLT
        /// </summary>
        XSLT = 0,

        /// <summary>
        /// Liquid
        /// </summary>
        Liquid = 1,
    }
}
