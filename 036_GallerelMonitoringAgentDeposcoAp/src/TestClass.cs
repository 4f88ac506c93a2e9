/*
 * Static helper whose one method returns the constant text "Hello World".
 */
namespace Gallerel.MonitoringAgent.Deposco.App
{
    public static class TestClass
    {
        public static string HelloWorld()
        {
            return "Hello World";
        }
    }


}
