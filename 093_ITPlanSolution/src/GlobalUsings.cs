// Files of this part call LINQ (Sum, Select, ToList, ...) without importing System.Linq: they were
// written for the SDK's implicit usings, which Directory.Build.props turns off.
global using System.Linq;
