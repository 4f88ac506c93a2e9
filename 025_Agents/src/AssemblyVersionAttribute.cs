using System.Reflection;

[assembly: AssemblyVersion("6.1.1.0")]
