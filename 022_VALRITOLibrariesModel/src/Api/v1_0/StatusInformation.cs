/*
 * A status entry with category, message and monitor code; Information nests child entries as a
 * tree.
 */
using VALRITO.Libraries.Model.Config;
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Api.v1_0
{
    public class StatusInformation
    {
        public StatusCategory Category { get; set; }

        public string Message { get; set; }

        public MonitorStatusCode Status { get; set; }

        public List<StatusInformation> Information { get; set; }
    }
}
