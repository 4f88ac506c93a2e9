/*
 * None 0; Invert, Exists, Exact use bit values 1, 2, 4.
 */
namespace VALRITO.Libraries.Model.Config
{
    public enum CustomMetaDataFilterOptions
    {
        None = 0,
        Invert = 1,
        Exists = 2,
        Exact = 4
    }
}
