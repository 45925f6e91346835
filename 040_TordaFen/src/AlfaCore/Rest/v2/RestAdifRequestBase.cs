using System.Collections.Generic;

namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// Common part of the ADIF import and export requests: the scheme to run, how it runs
    /// (synchronously with a timeout in seconds, verbose, without commit), the tables it reads,
    /// writes and indexes, the event called back when it ends, and the user arguments handed to
    /// the scheme. The defaults are those of the ADIF arguments.
    /// </summary>
    public abstract class RestAdifRequestBase : RestRequestBase
    {
        public string Scheme { get; set; } = "";

        public bool Synchron { get; set; } = true;

        public int SynchronTimeout { get; set; } = 60;

        public bool Verbose { get; set; } = true;

        public bool WithoutCommit { get; set; }

        /// <summary>Arguments for internal use, passed on as they are.</summary>
        public string InternlArgs { get; set; } = "";

        public string EventCallbackID { get; set; } = "";

        public string EventBaseObject { get; set; } = "";

        public string EventRestUserName { get; set; } = "";

        public string EventRestPassword { get; set; } = "";

        public string EventRestService { get; set; } = "";

        public string ReadTables { get; set; } = "";

        public string WriteTables { get; set; } = "";

        public string IndexTables { get; set; } = "";

        public bool ParseUserArgs { get; set; }

        public Dictionary<string, string> UserArgs { get; set; } = new Dictionary<string, string>();
    }
}
