using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle ("smart mod manager")]
[assembly: AssemblyDescription ("")]
[assembly: AssemblyProduct ("smart mod manager")]
[assembly: AssemblyVersion ("0.0.0.0")]
[assembly: InternalsVisibleTo ("Tests")]
