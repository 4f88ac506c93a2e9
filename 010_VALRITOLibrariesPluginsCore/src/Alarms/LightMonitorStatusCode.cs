using System.Xml.Serialization;

namespace VALRITO.Libraries.Plugins.Core.Alarms
{
    /// <summary>
    /// Light Model des StatusCodes eines Ereignisprotokolleintrages.
    /// </summary>
    public class LightMonitorStatusCode : AlarmPlugin.AlarmBaseClass
    {
        #region Konstruktoren

        /// <summary>
        /// Standardkonstruktor.
        /// </summary>
        public LightMonitorStatusCode() { }

        #endregion

        #region Properties

        /// <summary>
        /// Statuscode
        /// </summary>
        public int StatusCode { get; set; }

        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; set; }
        #endregion
    }
}
