/*
 * Runs BusinessLogger end to end. The test sets its output folder and message fields, adds two
 * context entries and makes sure the folder exists, then calls Write. It passes when Write returns
 * without throwing.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Gallerel.BizTalk.Logging.UnitTests
{
    [TestClass]
    public class BusinessLoggerTests
    {
        [TestMethod]
        public void Write_CreatesLogEventFile()
        {
            BusinessLogger businessLogger = new BusinessLogger();
            // This folder is hard-coded; the test creates the folder Write puts the file in (under
            // Mono with MONO_IOMAP=all that is the relative folder C:/Temp/BizTalk/Gallerel/Logging).
            businessLogger.OutputPath = @"C:\Temp\BizTalk\Gallerel\Logging\";
            // Combining the path with a file name and taking the directory back gives the output
            // folder itself, so CreateDirectory builds the whole folder chain.
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.Combine(businessLogger.OutputPath, "LogEvent.json")));
            businessLogger.LogAgentValueId = 42;
            businessLogger.EndPointUri = @"C:\Temp\JaneSample.txt";
            businessLogger.LogStatus = 1;
            businessLogger.MessageTypeName = "Orders";
            businessLogger.LogText = "Hello from Orchestration";
            businessLogger.AddContextValue("Receiver", "M3");
            businessLogger.AddContextValue("Sender", "Jane Sample");
            businessLogger.Body = "Hello World";
            businessLogger.OrchestrationName = "INT.001.Orders";
            businessLogger.LocalInterchangeId = System.Guid.NewGuid();

            // Write runs only after all fields are set.
            businessLogger.Write();
        }
    }
}
