namespace VALRITO.Libraries.Plugins.Core.AlarmPlugin.Models
{
    /// <summary>
    /// Holds one message template, either as XSLT or as Liquid text; which one a plugin uses is
    /// left to the plugin.
    /// </summary>
    public class LightStylesheet
    {
        /// <summary>
        /// Name des Stylsheets
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Description des Stylesheets.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// XSLT transformation for the message
        /// </summary>
        public string XSLT { get; set; }

        /// <summary>
        /// Liquid Messagetemplate
        /// </summary>
        public string Liquid { get; set; }
    }
}
