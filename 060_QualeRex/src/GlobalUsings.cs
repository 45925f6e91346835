// Usings that the files of this part take for granted (written for implicit usings): the session
// manager names Task, Func, Exception, IDisposable and Interlocked by their short names.
global using System;
global using System.Collections.Generic;
global using System.IO;
global using System.Linq;
global using System.Net.Http;
global using System.Threading;
global using System.Threading.Tasks;
