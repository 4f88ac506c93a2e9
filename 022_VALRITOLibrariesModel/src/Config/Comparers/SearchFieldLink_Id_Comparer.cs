namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares SearchFieldLink items by their ids.
    /// </summary>
    public class SearchFieldLink_Id_Comparer : Standard_Id_Comparer<SearchFieldLink>
    {
    }
}
