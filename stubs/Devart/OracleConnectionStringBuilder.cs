// Stand-in for Devart dotConnect for Oracle's OracleConnectionStringBuilder (not served by NuGet):
// only the members this product calls. It writes dotConnect's keys; OracleConnection turns them
// into an ODP.NET connection string.
using System;
using System.Data.Common;
using System.Globalization;

namespace Devart.Data.Oracle
{
    public class OracleConnectionStringBuilder : DbConnectionStringBuilder
    {
        internal const string UserIdKey = "User Id";
        internal const string PasswordKey = "Password";
        internal const string ServerKey = "Server";
        internal const string PortKey = "Port";
        internal const string SidKey = "SID";
        internal const string ServiceNameKey = "Service Name";
        internal const string DirectKey = "Direct";
        internal const string ConnectionTimeoutKey = "Connection Timeout";
        internal const string PoolingKey = "Pooling";
        internal const string MaxPoolSizeKey = "Max Pool Size";
        internal const string UnicodeKey = "Unicode";

        public OracleConnectionStringBuilder()
        {
        }

        public OracleConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string UserId
        {
            get => GetString(UserIdKey);
            set => this[UserIdKey] = value;
        }

        public string Password
        {
            get => GetString(PasswordKey);
            set => this[PasswordKey] = value;
        }

        /// <summary>
        /// The host for a direct connection, otherwise the TNS alias.
        /// </summary>
        public string Server
        {
            get => GetString(ServerKey);
            set => this[ServerKey] = value;
        }

        public int Port
        {
            get => GetInt(PortKey, 1521);
            set => this[PortKey] = value;
        }

        public string Sid
        {
            get => GetString(SidKey);
            set => this[SidKey] = value;
        }

        public string ServiceName
        {
            get => GetString(ServiceNameKey);
            set => this[ServiceNameKey] = value;
        }

        /// <summary>
        /// Whether Server is a host to connect to over TCP rather than a TNS alias.
        /// </summary>
        public bool Direct
        {
            get => GetBool(DirectKey, false);
            set => this[DirectKey] = value;
        }

        public int ConnectionTimeout
        {
            get => GetInt(ConnectionTimeoutKey, 15);
            set => this[ConnectionTimeoutKey] = value;
        }

        public bool Pooling
        {
            get => GetBool(PoolingKey, true);
            set => this[PoolingKey] = value;
        }

        public int MaxPoolSize
        {
            get => GetInt(MaxPoolSizeKey, 100);
            set => this[MaxPoolSizeKey] = value;
        }

        /// <summary>
        /// Kept in the connection string; ODP.NET always exchanges text as Unicode.
        /// </summary>
        public bool Unicode
        {
            get => GetBool(UnicodeKey, false);
            set => this[UnicodeKey] = value;
        }

        /// <summary>
        /// The same connection in ODP.NET's keys: User Id, Password, Data Source, Connection
        /// Timeout, Pooling and Max Pool Size.
        /// </summary>
        internal string ToOdpConnectionString()
        {
            // The Unicode key is kept in the connection string but is never read here, so it has
            // no effect on the ODP.NET connection. With Direct set, a SID takes precedence over
            // Service Name. For example, Server "db1", Port 1521 and no SID give "//db1:1521/"
            // plus the service name, or nothing after the slash when no service name is set.
            string dataSource = Server;
            if (Direct)
            {
                if (!string.IsNullOrEmpty(Sid))
                {
                    dataSource = string.Format(CultureInfo.InvariantCulture,
                        "(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST={0})(PORT={1}))(CONNECT_DATA=(SID={2})))", Server, Port, Sid);
                }
                else
                {
                    dataSource = string.Format(CultureInfo.InvariantCulture, "//{0}:{1}/{2}", Server, Port, ServiceName ?? string.Empty);
                }
            }

            var odp = new DbConnectionStringBuilder();
            if (!string.IsNullOrEmpty(UserId))
            {
                odp["User Id"] = UserId;
            }
            if (!string.IsNullOrEmpty(Password))
            {
                odp["Password"] = Password;
            }
            if (!string.IsNullOrEmpty(dataSource))
            {
                odp["Data Source"] = dataSource;
            }
            odp["Connection Timeout"] = ConnectionTimeout;
            odp["Pooling"] = Pooling;
            if (Pooling)
            {
                odp["Max Pool Size"] = MaxPoolSize;
            }
            return odp.ConnectionString;
        }

        private string GetString(string key)
        {
            return TryGetValue(key, out object value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : null;
        }

        private int GetInt(string key, int defaultValue)
        {
            return TryGetValue(key, out object value) ? Convert.ToInt32(value, CultureInfo.InvariantCulture) : defaultValue;
        }

        private bool GetBool(string key, bool defaultValue)
        {
            return TryGetValue(key, out object value) ? Convert.ToBoolean(value, CultureInfo.InvariantCulture) : defaultValue;
        }
    }
}
