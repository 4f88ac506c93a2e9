namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares Service items by their ids.
    /// </summary>
    public class Service_Id_Comparer : Standard_Id_Comparer<Service>
    {
    }
}
