/*
 * Opens and closes a .NET Remoting client connection to an AlfaServer. Connect picks a TCP binary
 * channel or an HTTP SOAP channel from the address prefix, registers it, and obtains a proxy
 * exposed through Server; Disconnect unregisters whichever channel is held. Callers call Connect,
 * use Server, then call Disconnect in a finally block.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Channels.Tcp;
using AlfaCore;
using System.Collections.Specialized;
using System.Collections;

namespace LandeVan
{
    public class AlfaWSServerBridge
    {
        private HttpChannel _httpChannel;
        private AlfaServer _server;
        // Remoting...
        private TcpChannel _tcpChannel;

        public AlfaServer Server
        {
            get { return _server; }
        }

        public void Connect(string aServerName, bool bEnsureSecurity)
        {
            try
            {
                string anAccessMode = "http";
                if (aServerName.IndexOf("tcp", StringComparison.Ordinal) == 0)
                    anAccessMode = "tcp";

                if (anAccessMode == "http")
                {
                    IDictionary anHTTPProps = new ListDictionary();
                    anHTTPProps.Add("name", "");
                    _httpChannel = new HttpChannel(anHTTPProps,
                                                   new SoapClientFormatterSinkProvider(),
                                                   new SoapServerFormatterSinkProvider());

                    ChannelServices.RegisterChannel(_httpChannel, bEnsureSecurity);
                }
                else
                {
                    IDictionary aTCPProps = new ListDictionary();
                    aTCPProps.Add("name", "");
                    _tcpChannel = new TcpChannel(aTCPProps,
                                                 new BinaryClientFormatterSinkProvider(),
                                                 new BinaryServerFormatterSinkProvider());

                    ChannelServices.RegisterChannel(_tcpChannel, bEnsureSecurity);
                }

                string aFullProtocol = aServerName;
                // The full address, prefix included, is the object URL; GetObject only builds a
                // proxy, so the server is first contacted when a method on Server is called.
                _server = (AlfaServer)Activator.GetObject(typeof(AlfaServer), aFullProtocol);
            }
            catch (Exception)
            {
                // Unregisters any channel registered before the error, so a failed Connect leaves
                // no channel behind; the exception is then rethrown unchanged.
                Disconnect();
                throw;
            }
        }

        public void Disconnect()
        {
            if (_httpChannel != null)
                ChannelServices.UnregisterChannel(_httpChannel);
                if (_tcpChannel != null)
                    ChannelServices.UnregisterChannel(_tcpChannel);
            // Clearing both fields makes a repeated Disconnect a no-op.
            _httpChannel = null;
            _tcpChannel = null;
        }
    }
}
