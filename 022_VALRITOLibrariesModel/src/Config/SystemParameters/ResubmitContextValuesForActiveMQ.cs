using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Config.SystemParameters
{
    /// <summary>
    /// Message type ids paired with a regex string and a group number.
    /// </summary>
    public class ResubmitContextValuesForActiveMQ
    {
        public List<int> MessageTypeIds { get; set; }
        public string KeyRegEx { get; set; }
        public int KeyGroup { get; set; }
    }
}
