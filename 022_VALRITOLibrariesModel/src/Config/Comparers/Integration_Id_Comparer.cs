namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares Integration items by their ids.
    /// </summary>
    public class Integration_Id_Comparer : Standard_Id_Comparer<Integration>
    {
    }
}
