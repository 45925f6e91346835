// Stand-in for Devart dotConnect for Oracle's OracleFailoverEventsArgs and its handler delegate
// (not served by NuGet): only the members this product calls.
using System;

namespace Devart.Data.Oracle
{
    public delegate void OracleFailoverEventHandler(object sender, OracleFailoverEventsArgs e);

    /// <summary>
    /// A step of a connection failover. Setting Retry during an Error step asks for another try.
    /// </summary>
    public class OracleFailoverEventsArgs : EventArgs
    {
        public OracleFailoverEventsArgs(OracleFailoverState state)
        {
            State = state;
        }

        public OracleFailoverState State { get; }

        public bool Retry { get; set; }
    }
}
