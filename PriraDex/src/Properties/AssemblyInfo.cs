using System.Reflection;

// Major version 4: the title's "V4" and the single-instance mutex PriraDex_V4 (App.CheckSingleton).
[assembly: AssemblyVersion("4.0.0.0")]
[assembly: AssemblyFileVersion("4.0.0.0")]
