namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares DisplayField items by their ids.
    /// </summary>
    public class DisplayField_Id_Comparer : Standard_Id_Comparer<DisplayField>
    {
    }
}
