// Usings that the files of this part take for granted (written for implicit usings): the resource
// providers name Stream, Enum and KeyNotFoundException by their short names.
global using System;
global using System.Collections.Generic;
global using System.IO;
global using System.Linq;
