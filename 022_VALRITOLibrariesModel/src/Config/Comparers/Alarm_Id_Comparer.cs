/*
 * Id-based comparer for Alarm; all logic comes from Standard_Id_Comparer.
 */
namespace VALRITO.Libraries.Model.Config.Comparers
{
    public class Alarm_Id_Comparer : Standard_Id_Comparer<Alarm>
    {
    }
}
