/*
 * Byte-sized column setup modes; two more names alias DisplayFieldConfiguration, so those three
 * share the value 2.
 */
namespace VALRITO.Libraries.Model.Config
{
    public enum CustomizedColumsConfigurationType : byte
    {
        Default = 0,
        Advanced = 1,
        DisplayFieldConfiguration = 2,
        OnDisplayFieldConfiguration = DisplayFieldConfiguration,
        ShowCustomizedColumsOnDisplayFieldConfiguration = DisplayFieldConfiguration,
    }
}
