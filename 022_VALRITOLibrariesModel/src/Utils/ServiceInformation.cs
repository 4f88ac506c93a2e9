using System;

namespace VALRITO.Libraries.Model.Utils
{
    /// <summary>
    /// A Windows service as listed by WMI (Win32_Service).
    /// </summary>
    [Serializable]
    public class ServiceInformation
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string StartMode { get; set; }

        /// <summary>
        /// The account the service runs as.
        /// </summary>
        public string StartName { get; set; }
    }
}
