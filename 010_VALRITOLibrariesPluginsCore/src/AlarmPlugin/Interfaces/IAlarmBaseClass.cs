namespace VALRITO.Libraries.Plugins.Core.AlarmPlugin.Interfaces
{
    /// <summary>
    /// Contract for models that can render themselves to XML and apply an XSLT stylesheet to a
    /// message.
    /// </summary>
    public interface IAlarmBaseClass
    {
        /// <summary>
        /// Erzeugt einen Xml-String aus einem Opject-Instanz.
        /// </summary>
        /// <returns></returns>
        string ToXml();

        /// <summary>
        /// Transformiert eine Nachricht mit einem Stylesheet.
        /// </summary>
        /// <param name="xsltBody">Inhalt des Stylesheets.</param>
        /// <param name="body">Inhalt welcher transformiert werden soll.</param>
        /// <returns>Transformierte Nachricht.</returns>
        string TransformMessage(string xsltBody, string body);
    }
}
