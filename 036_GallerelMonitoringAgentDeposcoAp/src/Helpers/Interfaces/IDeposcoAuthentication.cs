namespace Gallerel.MonitoringAgent.Deposco.App.Helpers.Interfaces
{
    /// <summary>
    /// Supplies the value sent in the authorization header of each remote request.
    /// </summary>
    public interface IDeposcoAuthentication
    {
        /// <summary>
        /// Create the AUTHORIZATION Request Header
        /// </summary>
        string CreateAuthorizationHeader();
    }
}
