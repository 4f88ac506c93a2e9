using System;

namespace VALRITO.Libraries.Common.Gallerel
{
    /// <summary>
    /// All the code needed to handle Console output in a unified way.
    /// </summary>
    public class ConsoleApp
    {
        /// <summary>
        /// Each event resets only when re-created by UseControlledTermination. Once set, it stays
        /// set.
        /// </summary>
        private static System.Threading.ManualResetEvent _terminationRequestedEvent = null;
        private static System.Threading.ManualResetEvent _terminationCompletedEvent = null;
        private static bool _usingTermination = false;
        /// <summary>
        /// This field holds the delegate passed to native code. Keeping it stops the garbage
        /// collector from freeing it while Windows can still call it.
        /// </summary>
        private static HandlerRoutine _handlerRoutine;
        private delegate bool HandlerRoutine(CtrlTypes CtrlType);
        /// <summary>
        /// The values match the Windows console control codes. Codes 3 and 4 are unused, so LOGOFF
        /// is 5 and SHUTDOWN is 6.
        /// </summary>
        private enum CtrlTypes
        {
            CTRL_C_EVENT = 0,
            CTRL_BREAK_EVENT,
            CTRL_CLOSE_EVENT,
            CTRL_LOGOFF_EVENT = 5,
            CTRL_SHUTDOWN_EVENT
        }
        /// <summary>
        /// This is a Windows-only import. Its return value is not checked.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Kernel32", EntryPoint = "SetConsoleCtrlHandler")]
        private static extern bool SetConsoleCtrlHandler(HandlerRoutine Handler, bool Add);

        /// <summary>
        /// Write Gallerel Logo in Console
        /// </summary>
        public static void WriteLogo()
        {
            System.Console.ForegroundColor = System.ConsoleColor.Cyan;
            System.Console.WriteLine(@"
      _   _    ___    ____    ___   _   _   ___   _____   _____
  _  | \ | |  / _ \  |  _ \  |___| | \ | | |_ _| |_   _| | ____| _
 / \_|  \| |_| | | |_| | | |_ / \__|  \| |__| |____| |___|  _|__/ \
 \_/ | |\  | | |_| | | |_| |  \_/  | |\  |  | |    | |   | |___ \_/
     |_| \_|  \___/  |____/  |___| |_| \_| |___|   |_|   |_____|
");
            ResetColor();
            // The year comes from the local clock on each call.
            System.Console.WriteLine(string.Format(" © {0} - GALLEREL{1}", DateTime.Now.Year, System.Environment.NewLine));
        }

        /// <summary>
        /// Write a DEBUG marker to the Console.
        /// </summary>
        public static void WriteDebug()
        {
            // Only the background colour is saved and restored. The foreground ends Gray. Each
            // leading space is written on the original background, so the box appears indented.
            System.ConsoleColor _OriginalColor = System.Console.BackgroundColor;
            System.Console.ForegroundColor = System.ConsoleColor.Black;
            System.Console.Write(" ");
            System.Console.BackgroundColor = System.ConsoleColor.Yellow;
            System.Console.WriteLine("╔═══════╗");
            System.Console.BackgroundColor = _OriginalColor;
            System.Console.Write(" ");
            System.Console.BackgroundColor = System.ConsoleColor.Yellow;
            System.Console.WriteLine("║ DEBUG ║");
            System.Console.BackgroundColor = _OriginalColor;
            System.Console.Write(" ");
            System.Console.BackgroundColor = System.ConsoleColor.Yellow;
            System.Console.WriteLine("╚═══════╝");
            System.Console.BackgroundColor = _OriginalColor;
            ResetColor();
        }

        /// <summary>
        /// Reset Console foregroundcolor to gray.
        /// </summary>
        private static void ResetColor()
        {
            // Every writer in this class ends on Gray rather than on whatever colour the console
            // had before.
            System.Console.ForegroundColor = System.ConsoleColor.Gray;
        }

        /// <summary>
        /// Write a line to Console
        /// </summary>
        /// <param name="value"></param>
        /// <param name="color"></param>
        public static void WriteLine(string value, System.ConsoleColor color)
        {
            System.Console.ForegroundColor = color;
            System.Console.WriteLine(value);
            ResetColor();
        }

        /// <summary>
        /// Write a time line to console (Prefixed with current time)
        /// </summary>
        /// <param name="value"></param>
        public static void WriteTimeLine(string value)
        {
            WriteTime();
            System.Console.WriteLine(" - " + value);
        }

        /// <summary>
        /// Write Current Time to Console
        /// </summary>
        private static void WriteTime()
        {
            // Invariant culture keeps a 24-hour HH:mm:ss in local time, whatever the thread
            // culture.
            System.Console.Write(" " + System.DateTime.Now.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Write a Time-Line to Console with specific Color
        /// </summary>
        /// <param name="value"></param>
        /// <param name="color"></param>
        public static void WriteTimeLine(string value, System.ConsoleColor color)
        {
            // The colour is set first, so the time prefix and the text share it.
            System.Console.ForegroundColor = color;
            WriteTimeLine(value);
            ResetColor();
        }

        /// <summary>
        /// Write a Time-Line key value to Console with specific Color on Value
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="valueColor"></param>
        public static void WriteTimeKeyValueLine(string key, string value, System.ConsoleColor valueColor)
        {
            // The time and key use the current foreground colour. The value goes on its own line
            // in valueColor, and a null value prints an empty line.
            WriteTime();
            System.Console.WriteLine(" - " + key + " : " );
            System.Console.ForegroundColor = valueColor;
            System.Console.WriteLine(value ?? "");
            ResetColor();
        }

        /// <summary>
        /// Write to Console using specific color
        /// </summary>
        /// <param name="value"></param>
        /// <param name="color"></param>
        public static void Write(string value, System.ConsoleColor color)
        {
            System.Console.ForegroundColor = color;
            System.Console.Write(value);
            ResetColor();
        }

        /// <summary>
        /// Write done in Console with specific color
        /// </summary>
        /// <param name="color"></param>
        public static void WriteOK(System.ConsoleColor color = System.ConsoleColor.Green)
        {
            System.Console.ForegroundColor = color;
            System.Console.WriteLine(" OK");
            ResetColor();
        }

        /// <summary>
        /// Write Error Done in Console with specific color
        /// </summary>
        /// <param name="color"></param>
        public static void WriteError(System.ConsoleColor color = System.ConsoleColor.Red)
        {
            System.Console.ForegroundColor = color;
            System.Console.WriteLine(" Error");
            ResetColor();
        }

        /// <summary>
        /// Write Failed with a specific message in Console with red color
        /// </summary>
        /// <param name="message"></param>
        public static void WriteFailed(string message)
        {
            System.Console.ForegroundColor = System.ConsoleColor.Red;
            // The message is a format argument, so braces inside it are printed as typed. A null
            // message prints "()".
            System.Console.WriteLine(" Failed! ({0})", message);
            ResetColor();
        }

        /// <summary>
        /// Write a Warning in Console with a certain color
        /// </summary>
        /// <param name="color"></param>
        public static void WriteWarning(System.ConsoleColor color = System.ConsoleColor.Yellow)
        {
            System.Console.ForegroundColor = color;
            System.Console.WriteLine(" Warning");
            ResetColor();
        }


        /// <summary>
        /// Sets the console so it can handle gracefully users CTRL+C, and shutdown/logoff/close events.
        /// 
        /// Use ConsoleApp.WaitOnTermination to know when users/windows is trying to gracefully terminate your service.
        /// Use ConsoleApp.PostTermination to tell your service left its last memories and is ready to be terminated.
        /// 
        /// Watch out, once a close/shutdown/logoff event is detected, the console application will remain active in 
        /// Windows for up to 5 seconds. Once terminationCompleted is called it will be closed in a couple of seconds.
        /// </summary>
        public static void UseControlledTermination()
        {
            // Call this once, before WaitOnTermination or PostTermination. A second call replaces
            // both events.
            _terminationRequestedEvent = new System.Threading.ManualResetEvent(false);
            _terminationCompletedEvent = new System.Threading.ManualResetEvent(false);
            _handlerRoutine = new HandlerRoutine(ConsoleCtrlCheck);
            SetConsoleCtrlHandler(_handlerRoutine, true);
            // The flag is set last, so Wait and Post keep throwing until the events and the
            // handler exist.
            _usingTermination = true;
        }

        /// <summary>
        /// Waits for one of the events in the UseControlledTermination to be happening and
        /// allows user to do its cleanup. Once Wait On Termination has finished you should call
        /// PostTermination.
        /// </summary>
        public static void WaitOnTermination()
        {
            if (!_usingTermination)
                throw new Exception("UseControlledTermination() must be called before you can use wait on termination");

            // Blocks until any control signal reaches ConsoleCtrlCheck.
            _terminationRequestedEvent.WaitOne();
        }

        /// <summary>
        /// Releases the Control+C or other close/shutdown/logoff event.
        /// Must only be called after you have performed your cleanup.
        /// </summary>
        public static void PostTermination()
        {
            if (!_usingTermination)
                throw new Exception("UseControlledTermination() must be called before you can use wait on termination");

            // Releases the handler thread blocked in ConsoleCtrlCheck. Because the event stays
            // set, later signals are answered at once.
            _terminationCompletedEvent.Set();
        }

        /// <summary>
        /// Internal function handling system events and releasing ManualResetEvents to release WaitOnTermination/PostTermination.
        /// </summary>
        /// <param name="ctrlType"></param>
        /// <returns></returns>
        private static bool ConsoleCtrlCheck(CtrlTypes ctrlType)
        {
            // Runs on a thread the system starts for the signal. Any code, listed or not, ends up
            // waiting for PostTermination.
            switch (ctrlType)
            {
                case CtrlTypes.CTRL_C_EVENT:
                    _terminationRequestedEvent.Set();
                    break;
                case CtrlTypes.CTRL_BREAK_EVENT:
                    _terminationRequestedEvent.Set();
                    break;
                case CtrlTypes.CTRL_CLOSE_EVENT:
                    _terminationRequestedEvent.Set();
                    break;
                case CtrlTypes.CTRL_LOGOFF_EVENT:
                case CtrlTypes.CTRL_SHUTDOWN_EVENT:
                    _terminationRequestedEvent.Set();
                    break;
            }

            // Wait for cleanup
            _terminationCompletedEvent.WaitOne();
            // Returning true marks the signal as handled, so Ctrl+C and Break do not end the
            // process by default. For close, logoff and shutdown, Windows ends the process once
            // this returns.
            return true;
        }
    }
}
