/*
 * Holds the settings read from a JSON check file, with one section each for a database, a web
 * server and an application server. Program deserializes the file into CheckConfig with Json.NET.
 * Before running each check it calls that section's IsValid, and it uses GetPort to turn the text
 * port into a number. A section missing from the JSON stays null, and Program tests for that
 * before calling IsValid.
 */
using System;

namespace ElleVik.Configuration
{
    public class CheckConfig
    {
        public Database Database { get; set; }

        public Webserver WebServer { get; set; }

        public Alfaserver AlfaServer { get; set; }
    }

    public class Database
    {
        public string ConnectionString { get; set; }

        public string AliasName { get; set; }

        /// <summary>
        /// Valid when at least one of the two values is non-blank, so a section with only an alias
        /// or only a connection string passes. Program prefers the alias when both are set.
        /// </summary>
        public bool IsValid()
        {
            bool ret = false;
            if (!string.IsNullOrEmpty(ConnectionString) && !string.IsNullOrWhiteSpace(ConnectionString))
            {
                ret = true;
            }
            if (!string.IsNullOrEmpty(AliasName) && !string.IsNullOrWhiteSpace(AliasName))
            {
                ret = true;
            }
            return ret;
        }
    }

    public class Webserver
    {
        public string Scheme { get; set; }

        public string Host { get; set; }

        public string Port { get; set; }

        public string Path { get; set; }

        /// <summary>
        /// Returns 0 when Port is null, blank or not a whole number. For example, "8080" gives 8080
        /// and "http" gives 0. No range check is made.
        /// </summary>
        public int GetPort()
        {
            int port;
            if (int.TryParse(Port, out port))
            {
                return port;
            }
            return 0;
        }

        /// <summary>
        /// Every field must be non-blank, and each failed test clears the result. Scheme must equal
        /// "http" or "https" exactly, so "HTTPS" fails. Port must parse as an int.
        /// </summary>
        public bool IsValid()
        {
            bool ret = true;
            if (!string.IsNullOrEmpty(Scheme) && !string.IsNullOrWhiteSpace(Scheme))
            {
                if (string.Compare(Scheme, "https", StringComparison.Ordinal) == 0 || string.Compare(Scheme, "http", StringComparison.Ordinal) == 0)
                {
                    ret = true;
                }
                else
                {
                    ret = false;
                }
            }
            else
            {
                ret = false;
            }

            if (string.IsNullOrEmpty(Host) || string.IsNullOrWhiteSpace(Host))
            {
                ret = false;
            }
            if (string.IsNullOrEmpty(Port) || string.IsNullOrWhiteSpace(Port))
            {
                ret = false;
            }
            else
            {
                int port;
                if (!int.TryParse(Port, out port))
                {
                    ret = false;
                }
            }
            if (string.IsNullOrEmpty(Path) || string.IsNullOrWhiteSpace(Path))
            {
                ret = false;
            }
            return ret;
        }
    }

    public class Alfaserver
    {
        public string Host { get; set; }

        public string Port { get; set; }

        public string ServicePath { get; set; }

        public int GetPort()
        {
            int port;
            if (int.TryParse(Port, out port))
            {
                return port;
            }
            return 0;
        }

        /// <summary>
        /// Same rules as Webserver.IsValid but without the scheme test: Host and ServicePath must
        /// be non-blank and Port must parse as an int.
        /// </summary>
        public bool IsValid()
        {
            bool ret = true;

            if (string.IsNullOrEmpty(Host) || string.IsNullOrWhiteSpace(Host))
            {
                ret = false;
            }
            if (string.IsNullOrEmpty(Port) || string.IsNullOrWhiteSpace(Port))
            {
                ret = false;
            }
            else
            {
                int port;
                if (!int.TryParse(Port, out port))
                {
                    ret = false;
                }
            }
            if (string.IsNullOrEmpty(ServicePath) || string.IsNullOrWhiteSpace(ServicePath))
            {
                ret = false;
            }

            return ret;
        }

    }
}
