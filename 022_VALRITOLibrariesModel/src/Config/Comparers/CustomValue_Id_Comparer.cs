namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares CustomValue items by their ids.
    /// </summary>
    public class CustomValue_Id_Comparer : Standard_Id_Comparer<CustomValue>
    {
    }
}
