// Files of this part call LINQ (Sum, Select, ToList, ...) without importing System.Linq: they were
// written for the SDK's implicit usings, which Directory.Build.props turns off.
global using System.Linq;
// So do the files written with file-scoped namespaces and no usings of their own: they take the
// other System namespaces of that set and the core's namespaces (QuanoLix, AlfaCore, PrideRen) for
// granted.
global using System;
global using System.Collections.Generic;
global using QuanoLix;
global using AlfaCore;
global using PrideRen;
// and the string tests they call as extension methods (IsEmptyOrNull).
global using QuanoLix.Utilities;
