namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares MessageType items by their ids.
    /// </summary>
    public class MessageType_Id_Comparer : Standard_Id_Comparer<MessageType>
    {
    }
}
