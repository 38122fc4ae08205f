using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;

// The program's assembly attributes (AssemblyInfo reads title, product and version: the product name and version
// also go into the "Source" of the .deploy files).
[assembly: AssemblyTitle("Signature Deployment")]
[assembly: AssemblyDescription("Deployment planning, configuration and data retrieval for Signature instruments")]
[assembly: AssemblyCompany("Calsatra")]
[assembly: AssemblyProduct("Signature Deployment")]
[assembly: AssemblyCopyright("Copyright © Calsatra")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: InternalsVisibleTo("Calsatra.Tests")]
