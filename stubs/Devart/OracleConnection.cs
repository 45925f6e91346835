// Stand-in for Devart dotConnect for Oracle's OracleConnection (not served by NuGet): only the
// members this product calls; on .NET the connection is made by ODP.NET
// (Oracle.ManagedDataAccess.Core). ODP.NET is not served for .NET Framework, so there Open fails.
using System;
using System.Data;
using System.Data.Common;
#if NET
using Odp = Oracle.ManagedDataAccess.Client;
#endif

namespace Devart.Data.Oracle
{
    public class OracleConnection : DbConnection
    {
        private string connectionString = string.Empty;
        private string moduleName;
#if NET
        private Odp.OracleConnection inner;
#endif

        public OracleConnection()
        {
        }

        public OracleConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public event OracleFailoverEventHandler Failover;

        /// <summary>
        /// A connection string with dotConnect's keys (see OracleConnectionStringBuilder).
        /// </summary>
        public override string ConnectionString
        {
            get => connectionString;
            set => connectionString = value ?? string.Empty;
        }

        /// <summary>
        /// Kept for callers that set it: outside a transaction every command commits by itself.
        /// </summary>
        public bool AutoCommit { get; set; } = true;

        public string UserId => new OracleConnectionStringBuilder(connectionString).UserId;

        /// <summary>
        /// The module name the session shows in V$SESSION.
        /// </summary>
        public string ModuleName
        {
            get => moduleName;
            set
            {
                moduleName = value;
#if NET
                if (inner != null && inner.State == ConnectionState.Open)
                {
                    inner.ModuleName = value;
                }
#endif
            }
        }

        public override string Database => string.Empty;

        public override string DataSource => new OracleConnectionStringBuilder(connectionString).Server ?? string.Empty;

#if NET
        public override string ServerVersion => inner?.ServerVersion ?? string.Empty;

        public override ConnectionState State => inner?.State ?? ConnectionState.Closed;

        internal Odp.OracleConnection Inner => inner;
#else
        public override string ServerVersion => string.Empty;

        public override ConnectionState State => ConnectionState.Closed;
#endif

        /// <summary>
        /// Opens the session and applies the application's OracleGlobalization settings.
        /// </summary>
        public override void Open()
        {
#if NET
            if (inner == null)
            {
                inner = new Odp.OracleConnection();
                inner.Failover += OnInnerFailover;
            }
            inner.ConnectionString = new OracleConnectionStringBuilder(connectionString).ToOdpConnectionString();
            try
            {
                inner.Open();
                if (moduleName != null)
                {
                    inner.ModuleName = moduleName;
                }
                foreach (string statement in OracleGlobalization.SessionStatements())
                {
                    using (var command = inner.CreateCommand())
                    {
                        command.CommandText = statement;
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Odp.OracleException ex)
            {
                throw OracleCommand.Wrap(ex);
            }
#else
            throw new PlatformNotSupportedException("No Oracle data provider is served for .NET Framework; the Devart stand-in connects on .NET only.");
#endif
        }

        public override void Close()
        {
#if NET
            inner?.Close();
#endif
        }

        /// <summary>
        /// Whether the server answers a query on this connection.
        /// </summary>
        public bool Ping()
        {
            if (State != ConnectionState.Open)
            {
                return false;
            }
            try
            {
                using (var command = CreateCommand())
                {
                    command.CommandText = "SELECT 1 FROM DUAL";
                    command.ExecuteScalar();
                }
                return true;
            }
            catch (DbException)
            {
                return false;
            }
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException("Oracle connections have no database to change to.");
        }

        public new OracleTransaction BeginTransaction(IsolationLevel isolationLevel)
        {
            return (OracleTransaction)BeginDbTransaction(isolationLevel);
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
#if NET
            if (inner == null)
            {
                throw new InvalidOperationException("The connection is not open.");
            }
            var level = isolationLevel == IsolationLevel.Unspecified ? IsolationLevel.ReadCommitted : isolationLevel;
            return new OracleTransaction(this, inner.BeginTransaction(level));
#else
            throw new PlatformNotSupportedException("No Oracle data provider is served for .NET Framework.");
#endif
        }

        protected override DbCommand CreateDbCommand()
        {
            return new OracleCommand { Connection = this };
        }

        protected override void Dispose(bool disposing)
        {
#if NET
            if (disposing && inner != null)
            {
                inner.Failover -= OnInnerFailover;
                inner.Dispose();
                inner = null;
            }
#endif
            base.Dispose(disposing);
        }

#if NET
        private Odp.OracleFailoverReturnCode OnInnerFailover(object sender, Odp.OracleFailoverEventArgs e)
        {
            OracleFailoverState state;
            switch (e.FailoverEvent)
            {
                case Odp.OracleFailoverEvent.Begin:
                    state = OracleFailoverState.Begin;
                    break;
                case Odp.OracleFailoverEvent.End:
                    state = OracleFailoverState.End;
                    break;
                case Odp.OracleFailoverEvent.Abort:
                    state = OracleFailoverState.Abort;
                    break;
                case Odp.OracleFailoverEvent.Reauth:
                    state = OracleFailoverState.Reauth;
                    break;
                default:
                    state = OracleFailoverState.Error;
                    break;
            }

            var args = new OracleFailoverEventsArgs(state);
            Failover?.Invoke(this, args);
            return args.Retry ? Odp.OracleFailoverReturnCode.Retry : Odp.OracleFailoverReturnCode.Success;
        }
#endif
    }
}
