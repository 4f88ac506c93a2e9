namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares Role items by their ids.
    /// </summary>
    public class Role_Id_Comparer : Standard_Id_Comparer<Role>
    {
    }
}
