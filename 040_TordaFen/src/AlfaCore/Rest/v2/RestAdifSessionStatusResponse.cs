using System;

namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// State of an ADIF run: its session, scheme, start and end, status, estimated execution time,
    /// the document the run wrote (folder and file) and whether it has a log.
    /// </summary>
    public class RestAdifSessionStatusResponse : RestResponseBase
    {
        public string SessionID { get; set; } = "";

        public string SchemeName { get; set; } = "";

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public string Status { get; set; } = "";

        public int EstimatedExecutionTime { get; set; }

        public string IDOCPath { get; set; } = "";

        public string IDOCFileName { get; set; } = "";

        public bool Log { get; set; }
    }
}
