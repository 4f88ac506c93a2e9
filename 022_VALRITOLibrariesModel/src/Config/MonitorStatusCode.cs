using System;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable()]
    public enum MonitorStatusCode
    {
        /// <summary>
        /// Sequential from 0, not flags, unlike PartStatusCode.
        /// </summary>
        OK,

        WARNING,

        ERROR,

        UNAVAILABLE,

        CONNECTION_ERROR,

        /// <summary>
        /// No status could be worked out for a monitor view.
        /// </summary>
        ConfigurationNotValid
    }
}
