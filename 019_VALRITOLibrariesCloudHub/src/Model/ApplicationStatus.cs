namespace VALRITO.Libraries.CloudHub.Model
{
    /// <summary>
    /// Statuses seen in the "status" property of an application.
    /// </summary>
    public class ApplicationStatus
    {
        /// <summary>
        /// Public static fields, not const, so code can reassign them at run time.
        /// </summary>
        public static string STARTED = "STARTED";
        public static string UNDEPLOYED = "UNDEPLOYED";
    }
}
