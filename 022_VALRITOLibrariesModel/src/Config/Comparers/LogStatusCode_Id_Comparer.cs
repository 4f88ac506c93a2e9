namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares LogStatusCode items by their ids.
    /// </summary>
    public class LogStatusCode_Id_Comparer : Standard_Id_Comparer<LogStatusCode>
    {
    }
}
