/*
 * Extends the service settings with this service's DAC package file name, two cache key names for
 * search fields of message types, a work item controller, a maintenance flag and SQL credentials.
 */
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Service.Models;
using VALRITO.Libraries.Service.WorkItems;

namespace Gallerel.Service.LoggingService.Models
{
    public class ExtendedServiceSettings : ServiceSettings
    {
        public string LogDatabaseDacPacFileName { get; set; }

        public string CacheKey_SearchFieldsInMessageTypes_ActiveDatabase { get; set; }
        public string CacheKey_SearchFieldsInMessageTypes_ArchiveDatabase { get; set; }

        public WorkItemController WorkItemController { get; set; }
        public bool InMaintenanceMode { get; set; }

        public SqlAuthentication SqlAuthentication { get; set; }
    }
    
    /// <summary>
    /// Holds a user id and password pair as plain strings.
    /// </summary>
    public class SqlAuthentication
    {
        public string UserId { get; set; }
        public string Password { get; set; }
    }  
}
