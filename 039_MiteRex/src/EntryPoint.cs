using MiteRex;
using System;

namespace MiteRex {
    /// <summary>
    /// Entry point; the exit code comes from the manager: 0 on success, 1 on failure.
    /// </summary>
    class EntryPoint {

        [STAThread]
        static int Main(string[] args) {
            ExpImpManager mgr = new ExpImpManager();
            return mgr.ExecuteMain(args);
        }
    }
}
