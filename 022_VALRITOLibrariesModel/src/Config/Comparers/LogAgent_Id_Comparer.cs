namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares LogAgent items by their ids.
    /// </summary>
    public class LogAgent_Id_Comparer : Standard_Id_Comparer<LogAgent>
    {
    }
}
