/*
 * Network probes used by the console checks: name resolution, a TCP port test and an HTTP fetch.
 * Each method returns a plain value instead of throwing for resolution or connection failures, and
 * sends those errors to LogHelper's debug log. CheckPort answers "is anything listening", while
 * CheckWebSite answers "does the web server respond at this URI".
 */
using System;
using System.Net;
using System.Net.Sockets;
using QuanoLix;

#pragma warning disable 1591

namespace IxleLix.Utils
{
    public static class DnsUtils
    {
        /// <summary>
        /// Returns the first IPv4 address resolved for the name. It returns "" when there is none
        /// or when resolution throws.
        /// </summary>
        public static string GetIpFromName(string strHostName)
        {
            try
            {
                IPHostEntry hostEntry = Dns.GetHostEntry(strHostName);
                IPAddress[] addr = hostEntry.AddressList;

                for (int i = 0; i < addr.Length; i++)
                {
                    if (addr[i].AddressFamily == AddressFamily.InterNetwork)
                        return addr[i].ToString();
                }
            }
            catch (Exception err)
            {
                LogHelper.WriteDebug(LogSubjects.Settings, err.Message, err);
            }

            return "";
        }

        /// <summary>
        /// True when at least one resolved address accepts a TCP connection on the port. Every
        /// address is tried even after a success, and a failed lookup gives false.
        /// </summary>
        public static bool CheckPort(string host, int port)
        {
            bool ret = false;
            try
            {
                IPHostEntry hostEntry = Dns.GetHostEntry(host);
                foreach (IPAddress address in hostEntry.AddressList)
                {
                    try
                    {
                        // A new client is created for each address, matching its family so both
                        // IPv4 and IPv6 work, and is disposed straight after the attempt.
                        using (TcpClient tcpClient = new TcpClient(address.AddressFamily))
                        {
                            tcpClient.Connect(address.ToString(), port);
                            ret = true;
                        }
                    }
                    catch (Exception err)
                    {
                        LogHelper.WriteDebug(LogSubjects.Settings, err.Message, err);
                    }
                }
            }
            catch (Exception err)
            {
                LogHelper.WriteDebug(LogSubjects.Settings, err.Message, err);
                ret = false;
            }
            return ret;
        }

        public static bool CheckWebSite(string webServerScheme, string host, int port, string path)
        {
            bool ret = true;

            // The URI is built outside the try, so an exception from UriBuilder reaches the
            // caller.
            UriBuilder uriB = new UriBuilder(webServerScheme, host, port, path);
            Uri uri = uriB.Uri;

            try
            {
                using (WebClient client = new WebClient())
                {
                    // Only whether the download succeeds matters; the body is discarded.
                    var x = client.DownloadString(uri);
                }
            }
            catch (Exception webException)
            {
                if (webException is WebException wex)
                {
                    // A protocol error means the server answered with an error status. A 401 keeps
                    // the result true because the site was reached, while 404 or 407 make it
                    // false. Timeouts, DNS failures and other non-web exceptions also give false.
                    if (wex.Status == WebExceptionStatus.ProtocolError)
                    {
                        switch (((HttpWebResponse)wex.Response).StatusCode)
                        {
                            case HttpStatusCode.OK:
                            case HttpStatusCode.Unauthorized:
                                break;
                            case HttpStatusCode.ProxyAuthenticationRequired:
                            default:
                                ret = false;
                                break;

                        }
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
            }

            return ret;
        }
    }
}
