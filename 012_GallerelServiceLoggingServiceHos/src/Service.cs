/*
 * Runs the logging host either under the Service Control Manager or, when started interactively,
 * as a console process. In console mode it registers a console control handler, builds and
 * initializes a LoggingServiceHost, waits through the ConsoleApp helpers, then stops the host. Two
 * static events link the handler's thread to Main: the handler sets the request event and then
 * blocks on the completion event, which Main sets only after the host has stopped.
 */
using Gallerel.Service.LoggingServiceHost;
using Gallerel.ProtectionService;

using System;
using System.Configuration;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using VALRITO.Libraries.Common;

namespace Gallerel.Service.LoggingServiceHost
{
    public static class Service
    {
        #region Fields
        private static readonly ManualResetEvent TerminationRequestedEvent;
        private static readonly ManualResetEvent TerminationCompletedEvent;
        /// <summary>
        /// Kept in a static field so the delegate handed to native code stays reachable for the
        /// whole process and is not garbage collected while still registered.
        /// </summary>
        private static readonly HandlerRoutine ConsoleCtrlHandler = ConsoleCtrlCheck;
        #endregion

        static Service()
        {
            TerminationRequestedEvent = new ManualResetEvent(false);
            TerminationCompletedEvent = new ManualResetEvent(false);
        }

        [DllImport("Kernel32")]
        public static extern bool SetConsoleCtrlHandler(HandlerRoutine Handler, bool Add);

        #region Nested Types
        public delegate bool HandlerRoutine(CtrlTypes CtrlType);
        /// <summary>
        /// Values match the Windows console control codes; 3 and 4 are unused, so LOGOFF is pinned
        /// to 5 and SHUTDOWN follows as 6.
        /// </summary>
        public enum CtrlTypes
        {
            CTRL_C_EVENT = 0,
            CTRL_BREAK_EVENT,
            CTRL_CLOSE_EVENT,
            CTRL_LOGOFF_EVENT = 5,
            CTRL_SHUTDOWN_EVENT
        }
        #endregion

        private static void Main(string[] args)
        {
            // Placed before the mode check, so it runs in both service and console mode.
            ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).EncryptConnectionString();

            // If we are in service mode we should not run these lines...
            if (!Environment.UserInteractive)
            {
                // UserInteractive is false when launched by the SCM, which then drives OnStart and
                // OnStop.
                ServiceBase.Run(new ServiceBase[] { new LoggingServiceHost() });
                return;
            }

            // Passing true adds the handler rather than removing it.
            SetConsoleCtrlHandler(ConsoleCtrlHandler, true);

            try
            {
                // Runs you program in a Console...

                Version version = Assembly.GetExecutingAssembly().GetName().Version;

                VALRITO.Libraries.Common.Gallerel.ConsoleApp.WriteLogo();

                VALRITO.Libraries.Common.Gallerel.ConsoleApp.WriteLine(String.Format("Gallerel Core Services - Logging Service {0}", version), ConsoleColor.Green);

                Console.WriteLine();
                Console.WriteLine(" In console mode");

                VALRITO.Libraries.Common.Gallerel.ConsoleApp.UseControlledTermination();

                Console.Write(" Starting the service... ");

                LoggingServiceHost consoleService = new LoggingServiceHost();
                // Called directly because OnStart is only invoked by the SCM.
                consoleService.Init();

                VALRITO.Libraries.Common.Gallerel.ConsoleApp.WriteLine("OK!", ConsoleColor.Green);
                Console.WriteLine(" Press CTRL+C, CTRL+BREAK or suppress the application to exit");
                Console.WriteLine("");

                VALRITO.Libraries.Common.Gallerel.ConsoleApp.WaitOnTermination();

                Console.Write(" Stopping the service... ");
                consoleService?.Stop();
                // Set only after Stop returns, releasing a control handler waiting at its WaitOne.
                TerminationCompletedEvent.Set();
                Console.WriteLine("OK!");

                VALRITO.Libraries.Common.Gallerel.ConsoleApp.PostTermination();
            }
            catch (Exception ex)
            {
                Console.WriteLine("");
                VALRITO.Libraries.Common.Gallerel.ConsoleApp.WriteLine("Unhandled exception thrown: ", ConsoleColor.Red);
                VALRITO.Libraries.Common.Gallerel.ConsoleApp.WriteLine(ex.ToString(), ConsoleColor.Red);

                VALRITO.Libraries.Common.Gallerel.ConsoleApp.WriteLine("Press any key to quit", ConsoleColor.White);
                // Holds the console open so the error can be read before exit.
                Console.ReadKey(true);
            }
        }

        private static bool ConsoleCtrlCheck(CtrlTypes ctrlType)
        {
            // Every listed code takes the same action; any other code skips the switch but still
            // waits below.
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

            // Holds the handler's thread until Main has stopped the host; returning true reports
            // the signal as handled.
            TerminationCompletedEvent.WaitOne();

            return true;
        }
    }
}
