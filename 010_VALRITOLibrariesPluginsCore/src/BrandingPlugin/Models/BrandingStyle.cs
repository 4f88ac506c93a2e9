namespace VALRITO.Libraries.Plugins.Core.BrandingPlugin.Models
{
    /// <summary>
    /// The style a branding plug-in returns; nothing in the back end reads its content.
    /// </summary>
    public class BrandingStyle
    {
    }
}
