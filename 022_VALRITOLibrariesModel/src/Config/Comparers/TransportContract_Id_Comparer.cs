using VALRITO.Libraries.Model.Config.Interfaces;

namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares TransportContract objects by their IDs.
    /// </summary>
    public class TransportContract_Id_Comparer : Standard_Id_Comparer<TransportContract>
    {
        /// <summary>
        /// Constructor delegates to base to share common functionality for class hierarchy.
        /// </summary>
        public TransportContract_Id_Comparer() : base() { }
    }
}
