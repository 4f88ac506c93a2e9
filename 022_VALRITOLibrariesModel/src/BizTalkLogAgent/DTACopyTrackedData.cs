using System;

namespace VALRITO.Libraries.Model.BizTalkLogAgent
{
    /// <summary>
    /// Summary description for DTACopyTrackedData
    /// </summary>
    public class DTACopyTrackedData
    {
        /// <summary>
        /// How many rows were inserted
        /// </summary>
        public int InsertedRows { get; set; }

        /// <summary>
        /// Return the LastDateTimeUtcForTrackedData tracked by the procedure
        /// </summary>
        public DateTime? LastLogDateTime { get; set; }
    }
}
