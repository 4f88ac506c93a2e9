/*
 * Status categories with explicit values 0 to 6; error and warning get separate members.
 */
namespace VALRITO.Libraries.Model.Api.v1_0
{
    public enum StatusCategory
    {
        LoggingService = 0,
        MonitoringService = 1,
        Database = 2,
        MonitorViewError = 3,
        MonitorViewWarning = 4,
        IntegrationManagerError = 5,
        IntegrationManagerWarning = 6,
    }
}
