namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares FilterGroup items by their ids.
    /// </summary>
    public class FilterGroup_Id_Comparer : Standard_Id_Comparer<FilterGroup>
    {
    }
}
