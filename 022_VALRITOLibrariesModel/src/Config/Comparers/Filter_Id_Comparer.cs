namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares Filter items by their ids.
    /// </summary>
    public class Filter_Id_Comparer : Standard_Id_Comparer<Filter>
    {
    }
}
