namespace TestDomainEntry
{
    /// <summary>
    /// The Logging Service looks for its files (the log database package, the plug-in folder) beside
    /// the entry assembly, its exe. A test domain has no entry assembly; running this exe in it (from
    /// the tests' output folder) makes it one, so the service finds the files the build put there.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
        }
    }
}
