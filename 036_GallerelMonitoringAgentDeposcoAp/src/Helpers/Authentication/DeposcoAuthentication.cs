/*
 * Stores a username and password and produces a credential string by joining them with a colon and
 * passing the result through the ToBase64 extension.
 */
using Gallerel.MonitoringAgent.Deposco.App.Extensions;
using Gallerel.MonitoringAgent.Deposco.App.Helpers.Interfaces;


namespace Gallerel.MonitoringAgent.Deposco.App.Helpers.Authentication
{
    public class DeposcoAuthentication : IDeposcoAuthentication
    {
        public DeposcoAuthentication() 
        {
            this.Username = "";
            this.Password = "";
        }
               
        public DeposcoAuthentication(string username, string password)
        {
            this.Username = username;
            this.Password = password;
        }

        /// <summary>
        /// For username "a" and password "b" the text encoded is "a:b". A colon inside either value
        /// is not escaped.
        /// </summary>
        public string CreateAuthorizationHeader()
        {
            return $"{this.Username}:{this.Password}".ToBase64();
        }
       
        public string Username { get; set; }

        public string Password { get; set; }
    }

   
}
