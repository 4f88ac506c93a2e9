/*
 * Text 1, File 2, then a gap up to MaxPredefinedConstant 99.
 */
namespace VALRITO.Libraries.Model.Config
{
    public enum CustomValueType
    {
        Text = 1,
        File = 2,
        MaxPredefinedConstant = 99
    }
}
