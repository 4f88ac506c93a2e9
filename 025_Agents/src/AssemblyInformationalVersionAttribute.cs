using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyInformationalVersion("6.1.1.0")]
