namespace VALRITO.Libraries.CloudHub.Model
{
    /// <summary>
    /// Statuses seen in the "status" property of an instance.
    /// </summary>
    public class InstanceStatus
    {
        /// <summary>
        /// Static fields, not const, so they can be reassigned at run time.
        /// </summary>
        public static string STARTED = "STARTED";
        public static string TERMINATED = "TERMINATED";
    }
}
