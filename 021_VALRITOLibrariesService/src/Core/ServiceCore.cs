using VALRITO.Libraries.Service.Loggers;
using VALRITO.Libraries.Service.Validate;
using VALRITO.Libraries.Service.Contracts;
using VALRITO.Libraries.Service.WorkItems;
using log4net;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel.Configuration;
using System.ServiceProcess;

namespace VALRITO.Libraries.Service.Core
{
    /// <summary>
    /// Defines the class <c>ServiceCore</c>, a simple service that provides basic functionality
    /// </summary>
    public abstract class ServiceCore : Log4NetLogger
    {
        private static readonly ILog _log;

        /// <summary>
        /// The revision.
        /// </summary>
        public readonly string _version;

        /// <summary>
        /// The current user
        /// </summary>
        public readonly string _currentUser;

        /// <summary>
        /// The settings
        /// </summary>
        public IServiceSettings _settings;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceCore"/> class.
        /// </summary>
        public ServiceCore(Type serviceType, ref IServiceSettings settings) : base(ref settings)
        {
            // The file version comes from the assembly containing serviceType, so the derived
            // service type gives its own version.
            var version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(serviceType).Location).FileVersion;
            _currentUser = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
            _version = version;
            _settings = settings;
        }

        /// <summary>
        /// Gets and verify connection string.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public string GetAndVerifyConnectionString(string name)
        {
            var returnValue = SettingsFileValidate.GetAndVerifyConnectionString(name);

            // Logged only after validation returns; an exception from validation skips this
            // message.
            LogDebug("Verified that the connection string with name '" + name + "' is OK!");

            return returnValue;
        }

        /// <summary>
        /// Gets the end point address by name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public string GetEndPointAddressByName(string name)
        {
            // Reads the WCF service model section from the executable configuration file on every
            // call.
            ServiceModelSectionGroup serviceModel = ServiceModelSectionGroup.GetSectionGroup(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None));

            string returnValue = null;
            foreach (ServiceElement service in serviceModel.Services.Services)
            {
                foreach (ServiceEndpointElement endpoint in service.Endpoints)
                {
                    if (endpoint.Name == name)
                    {
                        // localhost is replaced with the machine name so the address is reachable
                        // from other hosts.
                        returnValue = endpoint.Address.ToString().Replace("http://localhost:", "http://" + System.Environment.MachineName + ":");
                        // The break leaves only the inner loop, so a later service with an
                        // endpoint of the same name overwrites the result. Null is returned when
                        // no endpoint matches.
                        break;
                    }
                }
            }

            return returnValue;
        }
    }
}
