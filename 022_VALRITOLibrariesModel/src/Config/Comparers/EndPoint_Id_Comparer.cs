namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares EndPoint items by their ids.
    /// </summary>
    public class EndPoint_Id_Comparer : Standard_Id_Comparer<EndPoint>
    {
    }
}
