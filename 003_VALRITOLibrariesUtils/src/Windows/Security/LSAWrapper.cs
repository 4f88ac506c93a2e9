using System.Collections.Generic;

namespace VALRITO.Libraries.Utils.Windows.Security
{
    /// <summary>
    /// Windows user-right names, passed unchanged as privilegeName to LSAWrapper.SetRight.
    /// </summary>
    public class LocalSecurityAuthorityRights
    {
        /// <summary> SE_SERVICE_LOGON_NAME  Required to log on as a service. </summary> 
        public const string LogonAsService = "SeServiceLogonRight";

        /// <summary> SE_BATCH_LOGON_NAME  Required to log on using the batch logon type. </summary>
        public const string LogonAsBatchJob = "SeBatchLogonRight";

        /// <summary>
        /// SE_INTERACTIVE_LOGON_NAME A user can log on to the computer interactively
        /// </summary>
        public const string InteractiveLogon = "SeInteractiveLogonRight";

        /// <summary>
        /// SE_NETWORK_LOGON_NAME A user can log on to access network resources
        /// </summary>
        public const string NetworkLogon = "SeNetworkLogonRight";

        /// <summary> SE_AUDIT_NAME  Required to generate security audits. </summary>
        public const string GenerateSecurityAudits = "SeAuditPrivilege";        
    }

    /// <summary>
    /// Each call opens and disposes its own LocalSecurityAuthorityController, so no handle is kept
    /// between calls.
    /// </summary>
    public class LSAWrapper
    {
        public static IList<string> GetRights(string accountName)
        {
            using (var lsaController = new LocalSecurityAuthorityController())
            {
                return lsaController.GetRights(accountName);
            }
        }

        public static void SetRight(string accountName, string privilegeName)
        {
            using (var lsaController = new LocalSecurityAuthorityController())
            {
                lsaController.SetRight(accountName, privilegeName);
            }
        }
    }
}
