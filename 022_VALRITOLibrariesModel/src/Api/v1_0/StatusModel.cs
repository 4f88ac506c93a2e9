/*
 * Names a status report and lists its top-level status entries.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Api.v1_0
{
    public class StatusModel
    {
        public string Name { get; set; }

        public List<StatusInformation> Information { get; set; }
    }
}
