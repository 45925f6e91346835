namespace AlfaCore
{
    public partial class AlfaServer
    {
        /// <summary>
        /// Answers a monitor's ping: leaves aMsg.message empty when the server is ready, else sets
        /// the not-ready text (inferred from AlfaServerMonitor.Ping, which returns the message, and
        /// built on CheckServerState).
        /// </summary>
        public void Ping(ref AlfaServerMessage aMsg)
        {
            if (aMsg == null)
                aMsg = new AlfaServerMessage();
            CheckServerState(aMsg);
        }

        /// <summary>
        /// The number of pooled database connections marked "Free" (the UsageInfo the pool sets
        /// when a connection is released); counterpart of GetDatabaseConnectionsCount.
        /// </summary>
        public int GetFreeDatabaseConnectionsCount()
        {
            lock (_dbConnectionsLock)
            {
                int count = 0;
                foreach (AlfaDatabase db in _dbConnections)
                {
                    if (db != null && db.UsageInfo == "Free")
                        count++;
                }
                return count;
            }
        }
    }
}
