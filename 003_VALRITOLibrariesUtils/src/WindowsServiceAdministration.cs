/*
 * Manages Windows services on the local or a remote machine through three mechanisms. The sc
 * command-line tool installs, reconfigures, describes and deletes services; ServiceController
 * lists them, reads status and starts, stops, pauses or continues them; WMI queries on
 * Win32_Service read the description, start mode and account. The sc-based methods other than
 * InstallService first call ServiceExists and throw InvalidOperationException when the service is
 * missing. Install, path and start-type changes run through ExecuteServiceControlCommand, which
 * judges success by the word SUCCESS in sc's output. An empty server name means the local machine,
 * though each mechanism spells that differently, and the class holds no state between calls.
 */
using VALRITO.Libraries.Model.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Management;

namespace VALRITO.Libraries.Utils
{
   public static class WindowsServiceAdministration
    {
        /// <summary>
        /// The member names double as sc's start= option words, because GetStartTypeString passes
        /// the name through. Renaming a member changes the command sent. delayed_auto is the one
        /// name C# cannot spell as sc does.
        /// </summary>
        public enum StartType
        {
            boot = 0,
            system = 1,
            auto = 2,
            demand = 3,
            disabled = 4,
            delayed_auto = 5
        }

        /// <summary>
        /// Installes the service.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="binPath">The bin path.</param>
        /// <param name="startType">Type of the start.</param>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <param name="serverName">Name of the server.</param>
        /// <param name="output">The output.</param>
        /// <returns></returns>
        public static bool InstallService(string serviceName, string binPath, StartType startType, string username,
                                          string password, string serverName, out string output)
        {
            var start = GetStartTypeString(startType);

            // sc needs a space after each "option=" and none before it. {3} yields the "\\server "
            // prefix, empty for the local machine. This is the only string holding the real
            // password.
            var arguments = string.Format("{3}create \"{0}\" displayname= \"{0}\" binpath= \"{1}\" start= \"{2}\" obj= \"{4}\" password= \"{5}\"",
                serviceName, binPath, start, ServerPrefix(serverName), username, password);

            // This masked copy is traced and placed at the head of output, so anything that logs
            // output sees ***** instead of the password.
            var argumentsSafe = string.Format("{3}create \"{0}\" displayname= \"{0}\" binpath= \"{1}\" start= \"{2}\" obj= \"{4}\" password= \"*****\"",
                serviceName, binPath, start, ServerPrefix(serverName), username);

            Trace.WriteLine("Gallerel Install Service: " + argumentsSafe);

            // Returns true only when sc's combined output contains SUCCESS.
            return ExecuteServiceControlCommand(out output, arguments, argumentsSafe);
        }

        /// <summary>
        /// sc's "\\server " prefix, or nothing for a null or empty name, which sc takes as the
        /// local machine.
        /// </summary>
        private static string ServerPrefix(string serverName)
        {
            // For example, "APP1" yields \\APP1 followed by one space, so a command reads \\APP1
            // create "Name" ...; the C# literal "\\\\" is two backslashes, and the trailing space
            // separates the server from sc's verb.
            return string.IsNullOrEmpty(serverName) ? string.Empty : "\\\\" + serverName + " ";
        }

        private static string GetStartTypeString(StartType startType)
        {
            string start;
            if (startType == StartType.delayed_auto)
            {
                start = "delayed-auto";
            }
            else
            {
                // Any other member becomes its own name, so StartType.demand gives "demand". An
                // undefined value such as (StartType)9 makes Enum.GetName return null, which
                // string.Format renders as an empty start= "" option.
                start = Enum.GetName(typeof (StartType), startType);
            }
            return start;
        }

       /// <summary>
       /// Changes the description.
       /// </summary>
       /// <param name="serviceName">Name of the service.</param>
       /// <param name="description">The description.</param>
       /// <param name="serverName">Name of the server.</param>
       /// <exception cref="System.InvalidOperationException"></exception>
        public static void ChangeDescription(string serviceName, string description, string serverName = "")
        {
            // The check runs on the same server. A missing service throws before sc is launched,
            // and the name match is case-sensitive, as in ServiceExists.
            if (!ServiceExists(serviceName, serverName))
            {
                throw new InvalidOperationException(string.Format("Can't update a service that does not exist. Name: {0} on Server: {1}", serviceName, serverName));
            }

            var arguments = string.Format("{2}description \"{0}\" \"{1}\"",
                serviceName, description, ServerPrefix(serverName));

            // Launches sc and returns at once; the method neither waits for sc nor reads its
            // output or exit code.
            Process.Start(new ProcessStartInfo { FileName = "sc", Arguments = arguments });

        }

        /// <summary>
        /// Uninstalls the service.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="serverName">Name of the server.</param>
        /// <returns></returns>
        /// <exception cref="System.InvalidOperationException"></exception>
        public static void UninstallService(string serviceName, string serverName = "")
        {
            if (!ServiceExists(serviceName, serverName))
            {
                throw new InvalidOperationException(string.Format("Cannot uninstall a service that does not exist. Name: {0} on Server: {1}", serviceName, serverName));
            }

            var arguments = string.Format("{1}delete \"{0}\"",
                serviceName, ServerPrefix(serverName));

            // As with the description change, sc is only launched, so the service may still exist
            // when this method returns.
            Process.Start(new ProcessStartInfo { FileName = "sc", Arguments = arguments });
        }

        /// <summary>
        /// Changes the path for service.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="binPath">The bin path.</param>
        /// <param name="serverName">Name of the server.</param>
        /// <param name="output">The output.</param>
        /// <returns></returns>
        /// <exception cref="System.InvalidOperationException"></exception>
        public static bool ChangePathForService(string serviceName, string binPath, string serverName, out string output)
        {
            if (!ServiceExists(serviceName, serverName))
            {
                throw new InvalidOperationException(string.Format("Cannot change path for a service that does not exist. Name: {0} on Server: {1}", serviceName, serverName));
            }

            // Only the binary path is set. displayname= is also sent as the service name, so any
            // other display name is replaced. The arguments are passed twice because there is no
            // secret to mask.
            var arguments = string.Format("{2}config \"{0}\" displayname= \"{0}\" binpath= \"{1}\"",
                serviceName, binPath, ServerPrefix(serverName));

            return ExecuteServiceControlCommand(out output, arguments, arguments);
        }

        /// <summary>
        /// Changes the start type for service.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="startType">Type of the start.</param>
        /// <param name="serverName">Name of the server.</param>
        /// <param name="output">The output.</param>
        /// <returns></returns>
        /// <exception cref="System.InvalidOperationException"></exception>
        public static bool ChangeStartTypeForService(string serviceName, StartType startType, string serverName, out string output)
        {
            if (!ServiceExists(serviceName, serverName))
            {
                throw new InvalidOperationException(string.Format("Cannot change start type for a service that does not exist. Name: {0} on Server: {1}", serviceName, serverName));
            }

            var start = GetStartTypeString(startType);

            // Sets the start type and, as with the path change, resets the display name to the
            // service name.
            var arguments = string.Format("{2}config \"{0}\" displayname= \"{0}\" start= \"{1}\"",
                serviceName, start, ServerPrefix(serverName));

            return ExecuteServiceControlCommand(out output, arguments, arguments);
        }

        private static bool ExecuteServiceControlCommand(out string output, string arguments, string argumentsSafe)
        {
            
             // Runs sc with the real arguments, while output records only argumentsSafe.
             var exe = new Process();
            exe.StartInfo.FileName = "sc";
            exe.StartInfo.Arguments = arguments;

            exe.StartInfo.RedirectStandardOutput = true;
            exe.StartInfo.RedirectStandardError = true;
            exe.StartInfo.CreateNoWindow = true;

            // Redirecting standard output and error requires UseShellExecute to be false.
            exe.StartInfo.UseShellExecute = false;

            exe.Start();
            // output starts with the masked command line so that callers can see what was run.
            output = "sc " + argumentsSafe + Environment.NewLine;
                
            // All standard-output lines are read before any error lines, so output lists them in
            // that order.
            while (!exe.StandardOutput.EndOfStream)
            {
                output += exe.StandardOutput.ReadLine() + Environment.NewLine;
            }
            while (!exe.StandardError.EndOfStream)
            {
                output += exe.StandardError.ReadLine() + Environment.NewLine;
            }

            exe.WaitForExit();
            
            // The test is a case-sensitive substring match over the whole combined text, error
            // lines included.
            if (output.Contains("SUCCESS"))
            {
                return true;
            }

            return false;
        }

       /// <summary>
       /// Gets the service.
       /// </summary>
       /// <param name="serviceName">Name of the service.</param>
       /// <param name="machine">The machine.</param>
       /// <returns></returns>
        public static ServiceController GetService(string serviceName, string machine = "")
        {

            // Returns null when no service on that machine has exactly this name; string == is
            // ordinal and case-sensitive.
            return GetServices(machine).FirstOrDefault(sc => sc.ServiceName == serviceName);
        }

        public static bool ServiceExists(string name, string machine = "")
        {
            // Enumerates every service on the machine on each call, so each sc-based method pays
            // this cost before acting.
            return GetServices(machine).Any(sc => sc.ServiceName == name);
        }

        private static ServiceController[] GetServices(string machine)
        {
            // A null or empty name uses the overload for the local machine.
            if (string.IsNullOrEmpty(machine))
            {
                return ServiceController.GetServices();
            }

            return ServiceController.GetServices(machine);
        }

        public static ServiceControllerStatus GetServiceStatus(string serviceName, string machine = "")
        {

            // Chooses the local-machine constructor for an empty name; the controller is disposed
            // after its Status is read.
            if (string.IsNullOrEmpty(machine))
            {
                using (var controller = new ServiceController(serviceName))
                {
                    return controller.Status;
                }

            }
            else
            {
                using (var controller = new ServiceController(serviceName, machine))
                {
                    return controller.Status;
                }
            }
        }

        /// <summary>
        /// Gets the type of the service property.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="machine">The machine. If local machine, use a .</param>
        /// <returns>The status</returns>
        public static string GetServiceProperty(string property, string serviceName, string machine = ".")
        {
            // "." stands for the local machine in the WMI path \\.\root\cimv2, hence the default.
            var scope = new ManagementScope("\\\\" + machine + "\\root\\cimv2");
            scope.Connect();

            // EscapeWql keeps quotes or backslashes in the name from ending the WQL string
            // literal.
            var objQuery = new ObjectQuery("Select * from Win32_Service WHERE name = '" + EscapeWql(serviceName) + "'");

            var objMgmtSearcher = new ManagementObjectSearcher(scope, objQuery);

            // Returns from the first match only. A null property value and a missing service both
            // yield an empty string, so the result cannot tell them apart.
            foreach (var service in objMgmtSearcher.Get().Cast<ManagementObject>())
            {
                return service[property] == null ? string.Empty : service[property].ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets all services information.
        /// </summary>
        /// <param name="machineName">Name of the machine. If local machine, use a .</param>
        /// <returns></returns>
        public static List<ServiceInformation> GetAllServicesInformation(string machineName = ".")
        {
            // Builds one ServiceInformation per Win32_Service row. A null Description, StartMode
            // or StartName becomes an empty string.
            var list = new List<ServiceInformation>();

            var scope = new ManagementScope("\\\\" + machineName + "\\root\\cimv2");
            scope.Connect();

            var objQuery = new ObjectQuery("Select * from Win32_Service");

            using (var objMgmtSearcher = new ManagementObjectSearcher(scope, objQuery))
            {
                foreach (var service in objMgmtSearcher.Get().Cast<ManagementObject>())
                {
                    var serviceInformation = new ServiceInformation
                    {
                        Name = service["Name"].ToString(),
                        Description = service["Description"] == null ? string.Empty : service["Description"].ToString(),
                        StartMode = service["StartMode"] == null ? string.Empty : service["StartMode"].ToString(),
                        StartName = service["StartName"] == null ? string.Empty : service["StartName"].ToString()
                    };

                    list.Add(serviceInformation);
                }
            }

            return list;
        }

        /// <summary>
        /// Unlike GetServiceProperty, there is no default machine, so callers pass "." for the
        /// local one. A missing service throws a plain Exception instead of returning null.
        /// </summary>
        public static ServiceInformation GetServiceInformation(string serviceName, string machineName)
        {
            var scope = new ManagementScope("\\\\" + machineName + "\\root\\cimv2");
            scope.Connect();

            var objQuery = new ObjectQuery("Select * from Win32_Service WHERE name = '" + EscapeWql(serviceName) + "'");

            using (var objMgmtSearcher = new ManagementObjectSearcher(scope, objQuery))
            {
                foreach (var service in objMgmtSearcher.Get().Cast<ManagementObject>())
                {
                    return new ServiceInformation
                    {
                        Name = service["Name"].ToString(),
                        Description = service["Description"] == null ? string.Empty : service["Description"].ToString(),
                        StartMode = service["StartMode"] == null ? string.Empty : service["StartMode"].ToString(),
                        StartName = service["StartName"] == null ? string.Empty : service["StartName"].ToString()
                    };
                }
            }

            throw new Exception("Service Name '" + serviceName + "' not found.");
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped; in the reverse order, the backslash
        /// added for each quote would itself be doubled. For example, O'Neil\x becomes O\'Neil\\x.
        /// A null stays null, which concatenation renders as name = ''.
        /// </summary>
        private static string EscapeWql(string value)
        {
            if (value == null)
            {
                return null;
            }

            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Gets all services.
        /// </summary>
        /// <returns></returns>
        public static List<string> GetAllServices()
        {
             // Local machine only, returning service names.
             return ServiceController.GetServices().Select(sc => sc.ServiceName).ToList();
        }

        /// <summary>
        /// This overload returns the controller objects themselves rather than names, leaving their
        /// disposal to the caller.
        /// </summary>
        public static List<ServiceController> GetAllServices(string machineName)
        {
             return ServiceController.GetServices(machineName).ToList();
        }

        public static bool StartService(string serviceName, string server = "")
        {
            // An empty server becomes ".", which ServiceController treats as the local machine.
            server = string.IsNullOrEmpty(server) ? "." : server;

            using (var controller = new ServiceController(serviceName, server))
            {
                // Only a Stopped service is started. Any other state, including Running or
                // StartPending, returns false without acting, so false does not mean the service
                // is down.
                if (controller.Status == ServiceControllerStatus.Stopped)
                {
                    controller.Start();
                    // Blocks until the service reports Running, or returns to Stopped when it
                    // fails during startup.
                    controller.Refresh();
                    while (controller.Status != ServiceControllerStatus.Running &&
                           controller.Status != ServiceControllerStatus.Stopped)
                    {
                        // Polls every 250 ms. Refresh is needed because the controller caches
                        // Status until it is refreshed.
                        System.Threading.Thread.Sleep(250);
                        controller.Refresh();
                    }

                    // The final state decides the result: Running gives true, and Stopped, meaning
                    // it stopped during startup, gives false.
                    if (controller.Status == ServiceControllerStatus.Running)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        public static bool PauseService(string name, string machine = "")
        {
            machine = string.IsNullOrEmpty(machine) ? "." : machine;

            using (var controller = new ServiceController(name, machine))
            {
                // Pauses only a Running service that accepts pause and continue; otherwise it
                // returns false without sending anything.
                if (controller.Status == ServiceControllerStatus.Running &&
                    controller.CanPauseAndContinue)
                {
                    controller.Pause();
                    // WaitForStatus without a timeout blocks until the service reports Paused.
                    controller.WaitForStatus(ServiceControllerStatus.Paused);

                    if (controller.Status == ServiceControllerStatus.Paused)
                    {
                        return true;
                    }

                    return false;
                }

                return false;
            }
        }

        public static bool ContinueService(string name, string machine = "")
        {
            machine = string.IsNullOrEmpty(machine) ? "." : machine;

            using (var controller = new ServiceController(name, machine))
            {
                // Mirrors PauseService: only a Paused service that accepts pause and continue is
                // resumed.
                if (controller.Status == ServiceControllerStatus.Paused && controller.CanPauseAndContinue)
                {
                    controller.Continue();
                    // Blocks without a timeout until the service reports Running.
                    controller.WaitForStatus(ServiceControllerStatus.Running);

                    if (controller.Status == ServiceControllerStatus.Running)
                    {
                        return true;
                    }

                    return false;
                }

                return false;
            }
        }

        public static bool StopService(string serviceName, string server = "")
        {
            server = string.IsNullOrEmpty(server) ? "." : server;

            using (var controller = new ServiceController(serviceName, server))
            {
                // When the service does not accept a stop request, the method returns false
                // without acting.
                if (controller.CanStop)
                {
                    controller.Stop();
                    // Blocks without a timeout until the service reports Stopped, so a service
                    // that never stops keeps the caller waiting.
                    controller.WaitForStatus(ServiceControllerStatus.Stopped);

                    if (controller.Status == ServiceControllerStatus.Stopped)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

                return false;
            }
        }
    }
}
