using System.Reflection;

[assembly: AssemblyVersionAttribute("5.4.14.1")]
[assembly: AssemblyFileVersionAttribute("5.4.14.1")]
