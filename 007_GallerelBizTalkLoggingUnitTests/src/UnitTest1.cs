using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Gallerel.BizTalk.Logging.UnitTests
{
    [TestClass]
    public class UnitTest1
    {
        [TestMethod]
        public void TestMethod1()
        {
            BusinessLogger businessLogger = new BusinessLogger();
            // This folder is hard-coded; the test depends on it existing or being creatable on the
            // machine.
            businessLogger.OutputPath = @"C:\Temp\BizTalk\Gallerel\Logging\";
            businessLogger.LogAgentValueId = 42;
            businessLogger.EndPointUri = @"C:\Temp\JaneSample.txt";
            businessLogger.LogStatus = 1;
            businessLogger.MessageTypeName = "Orders";
            businessLogger.LogText = "Hello from Orchestration";
            businessLogger.AddContextValue("Receiver", "M3");
            businessLogger.AddContextValue("Sender", "Jane Sample");
            businessLogger.Body = "Hello World";
            businessLogger.OrchestrationName = "INT.001.Orders";
            // A fresh Guid on each run gives every written entry its own interchange id, so
            // repeated runs never share one.
            businessLogger.LocalInterchangeId = System.Guid.NewGuid();

            // The test has no assertions, so it passes whenever Write returns without throwing.
            businessLogger.Write();
        }
    }
}
