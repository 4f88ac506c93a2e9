/*
 * Id-based comparer for AutoHealing; all logic comes from Standard_Id_Comparer.
 */
namespace VALRITO.Libraries.Model.Config.Comparers
{
    public class AutoHealing_Id_Comparer : Standard_Id_Comparer<AutoHealing>
    {
    }
}
