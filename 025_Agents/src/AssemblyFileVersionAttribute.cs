using System.Reflection;

[assembly: AssemblyFileVersion("6.1.1.0")]
