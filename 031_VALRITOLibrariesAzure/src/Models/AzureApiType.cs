/*
 * Names kinds of Azure API; None, being zero, is the default.
 */
namespace VALRITO.Libraries.Azure.Models
{
    public enum AzureApiType
    {
        None,
        Managment,
        EventHubs
    }
}
