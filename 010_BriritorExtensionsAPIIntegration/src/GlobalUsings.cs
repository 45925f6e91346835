// The files of this part were written for implicit usings (ImplicitUsings is off in
// Directory.Build.props); these are the namespaces they use without a using line.
global using System;
global using System.Collections.Generic;
global using System.Linq;
