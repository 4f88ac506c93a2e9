namespace VALRITO.Libraries.Model.Config
{
    /// <summary>
    /// Represents <see cref="EndPoint.ConnectionType"/>
    /// </summary>
    public enum ConnectionType
    {
        /// <summary>
        /// Default is 0, the value when unset.
        /// </summary>
        Default = 0,
        ServiceBusRelay = 1,
    }
}
