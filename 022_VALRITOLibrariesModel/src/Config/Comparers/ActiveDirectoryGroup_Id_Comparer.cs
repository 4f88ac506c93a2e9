/*
 * Id-based comparer for ActiveDirectoryGroup; all logic comes from Standard_Id_Comparer.
 */
namespace VALRITO.Libraries.Model.Config.Comparers
{
    public class ActiveDirectoryGroup_Id_Comparer : Standard_Id_Comparer<ActiveDirectoryGroup>
    {
    }
}
