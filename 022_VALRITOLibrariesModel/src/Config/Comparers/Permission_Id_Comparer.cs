namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares Permission items by their ids.
    /// </summary>
    public class Permission_Id_Comparer : Standard_Id_Comparer<Permission>
    {
    }
}
