/*
 * Empty class with no members.
 */
namespace VALRITO.Libraries.Model.Config.Permissions
{
    public class MonitorViewPermissionObjectTypes
    {

    }
}
