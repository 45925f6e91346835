/*
 * Wraps one AlfaServerMonitor, the only state these methods share, and turns each of its
 * operations into a bool, a count or a message. Host, Port and ConnectionPoint are set first,
 * through the constructor or the setters. CheckAlfaServer then calls TryConnect, Ping, CheckIsDbOk
 * and TryDisconnect in that order. Each method catches the monitor's exceptions and writes them to
 * LogHelper's debug log rather than throwing.
 */
using System;
using QuanoLix;
using AlfaCore;

#pragma warning disable 1591

namespace IxleLix.Utils
{
    /// <summary>
    /// Checks an application server through a TorlafenServerMonitor: connect, ping, database access
    /// and disconnect. After a failed TryConnect or Disconnect the monitor is set to null, and
    /// every later call on this instance then reports failure.
    /// </summary>
    public class CheckServerPort
    {
        /// <summary>
        /// Created in both constructors. It stays non-null until a failure sets it to null.
        /// </summary>
        private AlfaServerMonitor alfaServerMon = null;

        public string Host
        {
            get => host;
            set
            {
                // A blank value is ignored and the previous host is kept, which starts as an empty
                // string.
                if (!string.IsNullOrWhiteSpace(value))
                    host = value;
            }
        }

        string host = "";

        public string ConnectionPoint
        {
            get => connectionPoint;
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                    connectionPoint = value;
            }
        }

        public int Port
        {
            get => port;
            set
            {
                // Only 1 to 65534 is stored. Any other value leaves the previous port, which
                // starts at 0.
                if (value > 0 && value < 65535)
                {
                    port = value;
                }
            }
        }

        int port = 0;
        string connectionPoint = "";

        /// <summary>
        /// Host stays empty here, so TryConnect skips the connection and still returns true.
        /// </summary>
        public CheckServerPort()
        {
            alfaServerMon = new AlfaServerMonitor();
        }

        /// <summary>
        /// Each argument goes through its property setter, so a blank host or an out-of-range port
        /// leaves the field default.
        /// </summary>
        public CheckServerPort(string aHost = "localhost", int aPort = 1880, string aConnectionPoint = "planningIT")
        {
            Host = aHost;
            Port = aPort;
            ConnectionPoint = aConnectionPoint;
            alfaServerMon = new AlfaServerMonitor();
        }

        /// <summary>
        /// Reports only that the monitor object exists, not that a connection is open.
        /// </summary>
        public bool IsOK
        {
            get
            {
                if (alfaServerMon != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns -1 when no monitor exists; otherwise it returns the monitor's count.
        /// </summary>
        public int DBConnectionsCount
        {
            get
            {
                if (alfaServerMon != null)
                {
                    return alfaServerMon.GetDBConnectionsCount();
                }
                else
                {
                    return -1;
                }
            }
        }
        /// <summary>
        /// The type test is false only for null. Any exception from TryDBConnection counts as
        /// "database not OK".
        /// </summary>
        public bool CheckIsDbOk()
        {
            if (alfaServerMon is AlfaServerMonitor)
            {
                try
                {
                    alfaServerMon.TryDBConnection();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            else
                return false;
        }

        public int FreeDBConnectionsCount
        {
            get
            {
                if (alfaServerMon != null)
                {
                    return alfaServerMon.GetFreeDBConnectionsCount();
                }
                else
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Any exception from the monitor's ping is logged and reported as false.
        /// </summary>
        public bool Ping()
        {
            var ret = true;
            if (alfaServerMon != null)
            {
                try
                {
                    alfaServerMon.Ping();
                    ret = true;
                }
                catch (Exception err)
                {
                    LogHelper.WriteDebug(LogSubjects.Settings, err.Message, err);
                    ret = false;
                }
            }
            else
            {
                ret = false;
            }
            return ret;
        }

        public bool TryConnect()
        {
            var ret = true;
            if (alfaServerMon != null)
            {
                try
                {
                    // With a blank host no connect call is made, yet the method reports success.
                    if (!string.IsNullOrWhiteSpace(host))
                    {
                        string aServiceUrl = @"tcp://" + host + ":" + port + @"/" + connectionPoint;
                        alfaServerMon.Connect("tcp", aServiceUrl, host, port, connectionPoint);
                    }
                    ret = true;
                }
                catch (Exception err)
                {
                    LogHelper.WriteDebug(LogSubjects.Settings, err.Message, err);
                    ret = false;
                    alfaServerMon = null;
                }
            }
            else
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Returns the monitor's Message.message text after disconnecting.
        /// </summary>
        public string TryDisconnect()
        {
            if (alfaServerMon != null)
            {
                try
                {
                    alfaServerMon.Disconnect();
                }
                catch (Exception err)
                {
                    LogHelper.WriteDebug(LogSubjects.Settings, err.Message, err);
                    // The message is read before the field is cleared, because it comes from the
                    // monitor.
                    var msg = alfaServerMon.Message.message;
                    alfaServerMon = null;
                    return msg;
                }

                return alfaServerMon.Message.message;

            }
            else
            {
                try
                {
                    alfaServerMon.TryDBConnection();
                }
                catch (Exception err)
                {
                    LogHelper.WriteDebug(LogSubjects.Settings, err.Message, err);

                }

                return "Error.";
            }
        }
    }
}
