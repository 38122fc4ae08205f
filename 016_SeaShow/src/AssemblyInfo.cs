using System.Runtime.CompilerServices;
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: InternalsVisibleTo("Calsatra.Tests")]
// SeaShow-V2.0.1-Rev-2534
[assembly: System.Reflection.AssemblyVersion("2.0.1.2534")]
