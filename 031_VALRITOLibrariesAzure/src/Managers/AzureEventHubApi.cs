/*
 * Declares an empty class in the Managers namespace with no members.
 */
namespace VALRITO.Libraries.Azure.Managers
{
    public class AzureEventHubApi
    {
    }
}
