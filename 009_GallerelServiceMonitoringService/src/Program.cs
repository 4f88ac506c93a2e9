/*
 * Encrypts the connection strings in the executable's configuration, then runs the monitoring host
 * in one of two ways. With no interactive user it hands the host to the service control manager;
 * otherwise it runs the host in a console until a control event arrives. In console mode a native
 * console control handler and Main coordinate through two events. The handler signals a request
 * and then blocks until Main signals that the host has stopped.
 */
using VALRITO.Libraries.Common;
using VALRITO.Libraries.Common.Gallerel;
using VALRITO.Libraries.Service.Models;
using Gallerel.ProtectionService;
using System;
using System.Configuration;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using static Gallerel.Service.MonitoringServiceHost.Service;


namespace Gallerel.Service.MonitoringServiceHost
{
    /// <summary>
    /// Service entrypoint.
    /// </summary>
    public static class Service
    {
        #region Private Members

        /// <summary>
        /// Both events start unsignaled and are never reset, so each one fires at most once per
        /// process.
        /// </summary>
        private static readonly ManualResetEvent TerminationRequestedEvent = new ManualResetEvent(false);
        private static readonly ManualResetEvent TerminationCompletedEvent = new ManualResetEvent(false);

        public enum CtrlTypes
        {
            CTRL_C_EVENT = 0,
            CTRL_BREAK_EVENT = 1,
            CTRL_CLOSE_EVENT = 2,
            CTRL_LOGOFF_EVENT = 5,
            CTRL_SHUTDOWN_EVENT = 6
        }

        public delegate bool HandlerRoutine(CtrlTypes CtrlType);

        /// <summary>
        /// Held in a static field so the delegate handed to native code stays referenced and is not
        /// garbage-collected while Windows can still call it.
        /// </summary>
        private static readonly HandlerRoutine ConsoleCtrlHandler = ConsoleCtrlCheck;

        #endregion

        [DllImport("Kernel32")]
        public static extern bool SetConsoleCtrlHandler(HandlerRoutine Handler, bool Add);

        /// <summary>
        /// Service entrypoint.
        /// </summary>
        static void Main(string[] args)
        {
            // Encrypt the connection strings in the configuration file
            Configuration configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None); ;
            configFile.EncryptConnectionString();
            // Under the service control manager UserInteractive is false. ServiceBase.Run blocks
            // until the service stops, so returning afterwards ends the process.
            if (!Environment.UserInteractive)
            {
                // Service mode
                ServiceBase.Run(new ServiceBase[] 
                { 
                    new MonitoringServiceHost() 
                });

                return;
            }

            // Interactive mode
            SetConsoleCtrlHandler(ConsoleCtrlHandler, true);

            try
            {
                var ass = Assembly.GetExecutingAssembly().GetName().Version;

                ConsoleApp.WriteLogo();
                ConsoleApp.WriteLine(string.Format("Gallerel Core Services - Monitoring Service {0}", ass), ConsoleColor.Green);

                Console.WriteLine();
                Console.WriteLine(" In console mode");
                
                ConsoleApp.UseControlledTermination();
                Console.Write(" Starting the service... ");

                MonitoringServiceHost s = new MonitoringServiceHost();
                s.Init();

                ConsoleApp.WriteLine("OK!", ConsoleColor.Green);

                Console.WriteLine(" Press CTRL+C, CTRL+BREAK or suppress the application to exit");
                Console.WriteLine("");

                ConsoleApp.WaitOnTermination();

                Console.Write(" Stopping the service... ");
                s?.Stop();
                // Setting this releases ConsoleCtrlCheck, which is blocked waiting on it, so the
                // control event finishes only after the host has been stopped.
                TerminationCompletedEvent.Set();

                Console.WriteLine("OK!");

                ConsoleApp.PostTermination();

            }
            catch (Exception ex)
            {
                Console.WriteLine("");
                ConsoleApp.WriteLine("Unhandled exception thrown: ", ConsoleColor.Red);

                ConsoleApp.WriteLine(ex.ToString(), ConsoleColor.Red);
                ConsoleApp.WriteLine("Press any key to quit", ConsoleColor.White);

                // Waits for a key so the exception text stays on screen before the console closes.
                Console.ReadKey(true);
            }
        }

        private static bool ConsoleCtrlCheck(CtrlTypes ctrlType)
        {
            // Every listed control type requests termination. An unlisted value skips the switch
            // but still waits below.
            switch (ctrlType)
            {
                case CtrlTypes.CTRL_C_EVENT:
                    TerminationRequestedEvent.Set();
                    break;

                case CtrlTypes.CTRL_BREAK_EVENT:
                    TerminationRequestedEvent.Set();
                    break;
                case CtrlTypes.CTRL_CLOSE_EVENT:
                    TerminationRequestedEvent.Set();
                    break;

                case CtrlTypes.CTRL_LOGOFF_EVENT:
                case CtrlTypes.CTRL_SHUTDOWN_EVENT:

                    TerminationRequestedEvent.Set();
                    break;
            }

            // For close, logoff and shutdown events, Windows ends the process once the handler
            // returns. Waiting here keeps the process alive until Main has stopped the host.
            // Returning true marks the event as handled.
            TerminationCompletedEvent.WaitOne();
            return true;
        }
    }
}
