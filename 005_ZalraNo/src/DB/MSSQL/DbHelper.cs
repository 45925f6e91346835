using System;
using System.Linq;
using System.Data;
using Microsoft.Data.SqlClient;
using AlfaCore;
using QuanoLix;
using System.Data.Common;

namespace ZalraNo.DB.MSSQL
{
    /// <summary>
    /// A class that helps use the MSSQL database connection and to do simple tasks in the database.
    /// </summary>
    public class DbHelper : IDisposable
    {
        private AlfaExternalSourceConnection _sourceConnection;
        private SqlConnection _conn;
        private bool _connected;

        /// <summary>
        /// Connection constructor
        /// </summary>
        /// <param name="anExtSource">Source connection with all information on connection.</param>
        public DbHelper(AlfaExternalSourceConnection anExtSource)
        {
            if (anExtSource != null)
            {
                _sourceConnection = anExtSource;
                return;
            }
            else
            {
                throw new AlfaExternalSourceConnectionException(SourceConnectionErrors.NoConnection);
            }
        }

        /// <summary>
        /// Point internal connection to a database.
        /// </summary>
        /// <param name="ConnectionString">MSSQL connection string.</param>
        public DbHelper(string ConnectionString)
        {
            // A null or blank string leaves the helper unconnected without throwing. Any other
            // string opens the connection immediately, so a bad server or login throws from the
            // constructor.
            if (!string.IsNullOrWhiteSpace(ConnectionString))
            {
                _conn = new SqlConnection();
                _conn.ConnectionString = ConnectionString;
                this.ConnectToDatabase();
            }
        }

        /// <summary>
        /// Point internal connection to a database.
        /// </summary>
        public void ConnectToDatabase()
        {
            try
            {
                _conn.Open();
                _connected = true;
            }
            catch
            {
                // The flag is cleared before rethrowing so Connected never reports a failed open
                // as connected.
                _connected = false;
                throw;
            }
        }

        public void DisconnectFromDatabase()
        {
            _conn.Close();
            _connected = false;
        }

        /// <summary>
        /// Returns a MS SQL connection string.
        /// </summary>
        /// <param name="DataSource">A server where the a database is placed.</param>
        /// <param name="IntegratedSecurity">Type of the server connection - integrated or with a user name and password.</param>
        /// <param name="UserID">If with a user name a user name to log in.</param>
        /// <param name="Password">If with a user name a password for the user.</param>
        /// <param name="InitialCatalog">A database to focus to.</param>
        /// <returns>MS SQL connection string.</returns>
        public static string ConnectionBuilder(string DataSource, bool IntegratedSecurity, string UserID, string Password, string InitialCatalog = "master")
        {
            // The builder quotes each value, so a password containing ';' or '=' stays one value
            // and adds no keywords.
            var csb = new SqlConnectionStringBuilder();
            csb.DataSource = DataSource;
            csb.InitialCatalog = InitialCatalog;
            csb.IntegratedSecurity = IntegratedSecurity;
            // UserID and Password are only written for SQL logins. With integrated security they
            // are left out even when supplied.
            if (!IntegratedSecurity)
            {
                csb.UserID = UserID;
                csb.Password = Password;
            }
            // With pooling off, Close or Dispose ends the server session each time instead of
            // returning it to a pool.
            csb.Pooling = false;
            return csb.ConnectionString;
        }

        /// <summary>
        /// Checks if a given connection string is in the correct format.
        /// </summary>
        /// <param name="ConnString">MS SQL connection string.</param>
        /// <returns><c>true</c> is a connection string is in the correct format, otherwise <c>false</c>.</returns>
        public static bool CheckConnectionString(string ConnString)
        {
            // This only parses the string and never contacts the server. A malformed string or
            // unknown keyword makes the constructor throw.
            try
            {
                var csb = new SqlConnectionStringBuilder(ConnString);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.All, e.Message, e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads all the database names on the server from the internal connection.
        /// </summary>
        /// <returns>A collection of database names.</returns>
        public AlfaStrArray ReadAllDatabases()
        {
            AlfaStrArray dbs = new AlfaStrArray();

            // A missing or closed connection yields an empty list rather than an error.
            if (_conn != null && _conn.State == System.Data.ConnectionState.Open)
            {
                DataTable sch = _conn.GetSchema("Databases");
                if (sch.Rows.Count > 0)
                {
                    foreach (DataRow dr in sch.Rows)
                    {
                        dbs.Add(dr["database_name"].ToString());
                    }
                }
            }

            return dbs;
        }

        /// <summary>
        /// Read all the table names from the database in the internal connection.
        /// </summary>
        /// <returns>A collection of table names of the database in the internal connection.</returns>
        public AlfaStrArray ReadAllDatabaseTables()
        {
            AlfaStrArray ts = new AlfaStrArray();

            if (_conn != null && _conn.State == System.Data.ConnectionState.Open)
            {
                // Only TABLE_NAME is kept, so same-named tables in different schemas appear as
                // repeated entries.
                DataTable sch = _conn.GetSchema("Tables");
                if (sch.Rows.Count > 0)
                {
                    foreach (DataRow dr in sch.Rows)
                    {
                        ts.Add(dr["TABLE_NAME"] as string);
                    }
                }
            }

            return ts;
        }

        /// <summary>
        /// Gets an array of servers on the local machine.
        /// </summary>
        /// <param name="aServerName">server filter to find for (can be set to an empty string)</param>
        /// <returns>An array of servers on the local machine.</returns>
        public static AlfaStrArray GetInstalledServers(string aServerName)
        {
            AlfaStrArray ServerNames = new AlfaStrArray();

            try
            {
                string str;
                // The enumerator queries the network, so it can be slow and can miss hosts. The
                // registry pass below adds local instances it did not report.
                var dt = SqlClientFactory.Instance.CreateDataSourceEnumerator().GetDataSources();

                foreach (DataRow row in dt.Rows)
                {
                    // The filter is an exact, case-sensitive match on the host name, and a blank
                    // filter passes every row. Filter "SRV1" with instance "SQLEXPRESS" gives
                    // "SRV1\SQLEXPRESS".
                    if (row["ServerName"].ToString().CompareTo(aServerName) == 0 || string.IsNullOrWhiteSpace(aServerName))
                    {
                        str = null;
                        if (string.IsNullOrWhiteSpace(row["InstanceName"].ToString()))
                        {
                            str = row["ServerName"].ToString();
                        }
                        else
                        {
                            str = row["ServerName"].ToString() + @"\" + row["InstanceName"].ToString();
                        }

                        if (str != null && !ServerNames.Contains(str))
                        {
                            ServerNames.Add(str);
                        }
                    }
                }

                // If the key or the value is missing, a NullReferenceException here is caught
                // below, and the network results already collected are still returned.
                string[] instalnceNames;
                using (var sqlKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Microsoft SQL Server"))
                {
                    instalnceNames = (string[])sqlKey.GetValue("InstalledInstances");
                }
                if (instalnceNames.Length > 0)
                {
                    foreach (string st in instalnceNames)
                    {
                        string sqlInstance = "";
                        // MSSQLSERVER is the default instance, which is addressed by the machine
                        // name alone.
                        if (st == "MSSQLSERVER")
                        {
                            sqlInstance = Environment.MachineName;
                            if (!ServerNames.Contains(sqlInstance))
                            {
                                if (string.IsNullOrWhiteSpace(aServerName))
                                {
                                    ServerNames.Add(sqlInstance);
                                }
                                else if (sqlInstance.CompareTo(aServerName) == 0)
                                {
                                    ServerNames.Add(sqlInstance);
                                }
                            }
                        }
                        else
                        {
                            sqlInstance = Environment.MachineName + @"\" + st;
                            if (!ServerNames.Contains(sqlInstance))
                            {
                                if (string.IsNullOrWhiteSpace(aServerName))
                                {
                                    ServerNames.Add(sqlInstance);
                                }
                                else if (Environment.MachineName.CompareTo(aServerName) == 0)
                                {
                                    ServerNames.Add(sqlInstance);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.All, e.Message, e);
            }

            return ServerNames;
        }

        /// <summary>
        /// Checks if a internal connection to the database established.
        /// </summary>
        public bool Connected
        {
            get
            {
                return _connected;
            }
        }

        /// <summary>
        /// Returns a ColumnDescriptionCollection of the table named by a argument. 
        /// If argument is empty string or null or connection is not established an empty collection is returned.
        /// </summary>
        /// <param name="TableName">Name of the table.</param>
        /// <returns>A column collection.</returns>
        internal ColumnDescriptionCollection GetColumnDescription(string TableName)
        {
            var tcc = new ColumnDescriptionCollection();
            if (_connected)
            {
                try
                {
                    // Catalog and schema are left open, so same-named tables in several schemas
                    // merge. A column name repeated across them makes Add throw, and the
                    // collection is returned partly filled.
                    DataTable sch = _conn.GetSchema("Columns", new[] {
                        null, // catalog
                        null, // schema
                        TableName, // table name
                        null // column name
                    });

                    if (sch.Rows.Count > 0)
                    {
                        foreach (DataRow dr in sch.Rows)
                        {
                            // DATA_TYPE holds the bare type name, for example "nvarchar" without
                            // its length.
                            tcc.Add(dr["COLUMN_NAME"].ToString(), dr["DATA_TYPE"].ToString());
                        }
                    }
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.All, e.Message, e);
                }

            }
            return tcc;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposed;
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // _conn is null after the source-connection constructor or a blank connection
                    // string.
                    if (_conn != null)
                        _conn.Dispose();
                }
            }
        }
        #endregion
    }
}
