using System;

namespace VALRITO.Libraries.Model.Transfigures
{
    /// <summary>
    /// The state of an audited item before and after a change; written to the audit log as JSON.
    /// </summary>
    [Serializable]
    public class AuditingItem
    {
        /// <summary>
        /// Full name of the audited item's type.
        /// </summary>
        public string Type { get; set; }

        public object Before { get; set; }

        /// <summary>
        /// Set once the change has succeeded.
        /// </summary>
        public object After { get; set; }
    }
}
