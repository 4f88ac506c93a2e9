using VALRITO.Libraries.Model.Config.Interfaces;

namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares Resource objects by their IDs.
    /// </summary>
    public class Resource_Id_Comparer : Standard_Id_Comparer
    {
        /// <summary>
        /// Constructor delegates to base to share common functionality for class hierarchy.
        /// </summary>
        public Resource_Id_Comparer() : base() { }
    }
}
