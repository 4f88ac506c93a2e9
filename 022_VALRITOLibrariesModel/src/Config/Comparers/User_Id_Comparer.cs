using VALRITO.Libraries.Model.Config.Interfaces;

namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares User objects by their IDs.
    /// </summary>
    public class User_Id_Comparer : Standard_Id_Comparer<User>
    {
        /// <summary>
        /// Constructor delegates to base to share common functionality for class hierarchy.
        /// </summary>
        public User_Id_Comparer() : base() { }
    }
}
