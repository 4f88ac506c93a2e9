namespace VALRITO.Libraries.Model.Config
{
    /// <summary>
    /// Note! This enum is Flag-enabled.
    /// </summary>
    public enum UserNotificationStatus
    {
        /// <summary>
        /// Ok is 0, so a mask of 0 means no flags set.
        /// </summary>
        Ok = 0,
        Information = 1,
        Warning = 2,
        Error = 4,
        Critical = 8,
        Maintenance = 16,
    }
}
