using System.Reflection;

// Settings takes the product name from this title and picks the product of the same name in the
// embedded SignConfig.xml.
[assembly: AssemblyTitle("ZenreVik")]
[assembly: AssemblyFileVersion("1.0.0.0")]
