/*
 * One member, Default (0), which is also the type's default.
 */
namespace VALRITO.Libraries.Model.Config
{
    public enum IntegrationLandscapeDisplayMode
    {
        Default
    }
}
