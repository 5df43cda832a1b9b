using System.Reflection;
using VallaZa.Wpf.Common;

[assembly: AssemblyTitle("VallaZa SQL Studio")]
[assembly: AssemblyProduct("VallaZa SQL Studio")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: ProductName(Name = "SQLStudio")]
