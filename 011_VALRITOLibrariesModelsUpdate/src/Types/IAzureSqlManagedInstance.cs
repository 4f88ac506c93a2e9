/*
 * Declares read-write settings for an Azure SQL Managed Instance: an enable flag, user
 * credentials, two boolean options and an integer timeout.
 */
namespace VALRITO.Libraries.Models.Update.Types
{
    public interface IAzureSqlManagedInstance
    {
        bool UseAzureSqlManagedInstance { get; set; }
        bool MultipleActiveResultSets { get; set; }
        bool PersistSecurityInfo { get; set; }
        string UserId { get; set; }
        string Password { get; set; }
        int ConnectionTimeout { get; set; }
    }
}
