using VALRITO.Libraries.Model.Config.Interfaces;

namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares MonitorAgent objects by their IDs.
    /// </summary>
    public class MonitorAgent_Id_Comparer : Standard_Id_Comparer<MonitorAgent>
    {
        /// <summary>
        /// Constructor delegates to base to share common functionality for class hierarchy.
        /// </summary>
        public MonitorAgent_Id_Comparer() : base() { }
    }
}
