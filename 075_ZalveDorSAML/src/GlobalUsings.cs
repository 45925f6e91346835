// Usings that the files of this part take for granted (written for implicit usings).
global using System;
global using System.Collections.Generic;
global using System.IO;
global using System.Linq;
