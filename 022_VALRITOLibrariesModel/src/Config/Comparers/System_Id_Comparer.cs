using VALRITO.Libraries.Model.Config.Interfaces;

namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares System objects by their IDs.
    /// </summary>
    public class System_Id_Comparer : Standard_Id_Comparer
    {
        /// <summary>
        /// Constructor delegates to base to share common functionality for class hierarchy.
        /// </summary>
        public System_Id_Comparer() : base() { }
    }
}
