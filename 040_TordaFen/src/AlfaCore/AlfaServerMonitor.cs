/*
 * Checks that a remote server is reachable, registers .NET Remoting client channels for it and
 * gets a proxy to it, then passes status queries through that proxy. Connect first makes a plain
 * TCP connection to the host. For each address family it then tests whether Negotiate
 * authentication succeeds, which decides whether that channel is registered as secure. Finally it
 * builds the AlfaServer proxy from the connection string. Ping, the database count methods and
 * TryDBConnection all go through the proxy held in server, so they need a successful Connect
 * first. Disconnect unregisters every channel that is set and clears the fields, and Connect calls
 * it itself when any step fails.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Principal;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Channels.Tcp;
using QuanoLix;


namespace AlfaCore
{
  public class AlfaServerMonitor
  {
    // fields
    private AlfaServerMessage message = new AlfaServerMessage();
    /// <summary>
    /// Connect fills either the two HTTP fields or the two TCP fields, depending on the protocol;
    /// the IPv6 field stays null when the OS has no IPv6 support, and Disconnect unregisters
    /// whichever fields are set.
    /// </summary>
    private HttpChannel httpChannel = null;
    private HttpChannel httpChannelIpV6 = null;
    private TcpChannel tcpChannel = null;
    private TcpChannel tcpChannelIpV6 = null;
    private AlfaServerMessage serverMsg = null;
    /// <summary>
    /// Remoting proxy created by Connect; it is null before that and after Disconnect, so calling
    /// the query methods without a connection throws NullReferenceException.
    /// </summary>
    private AlfaServer server = null;


    // construction & destruction
    public AlfaServerMonitor()
    {
    }


    // properties
    public AlfaServerMessage Message
    {
      // Returns the one shared message object, which Ping and TryDBConnection reset and the server
      // fills by reference, so it only reflects the latest call.
      get { return message; }
    }


    // methods
    public void Connect(string aProtocol, string aConnectionString, string host, int port, string channelName)
    {
      serverMsg = new AlfaServerMessage();
      // This is always true, so every secure channel below asks for Impersonation rather than
      // Identification.
      bool useTransparentProxyScheme = true;

      // A fresh GUID on each call gives every registered channel a unique name, because
      // ChannelServices rejects a channel whose name is already registered; the IPv6 channel adds
      // a suffix for the same reason.
      string channelId = AlfaGuid.New();


      try
      {
        // Throws before any new channel is registered when the host cannot be reached over IPv4 or
        // IPv6, so a failure here leaves no new channel behind.
        this.PingServer(host, port);

        if (aProtocol == "http")
        {
          IDictionary properties = new Hashtable();
          // Port 0 lets the system pick any free port for the channel instead of a fixed one.
          properties["port"] = 0;
          properties["name"] = channelId;
          // The channel is secure only if Negotiate authentication to the same host and port over
          // IPv4 succeeds; the same result is passed as the ensureSecurity flag of
          // RegisterChannel.
          bool secure = this.TestEnsureSecurity(host, port, false);
          properties["secure"] = secure;
          if (secure)
          {
            properties["tokenImpersonationLevel"] = useTransparentProxyScheme ? TokenImpersonationLevel.Impersonation : TokenImpersonationLevel.Identification;
            properties["protectionLevel"] = ProtectionLevel.EncryptAndSign;
          }
          properties["bindTo"] = IPAddress.Any.ToString();
          httpChannel = new HttpChannel(properties, new SoapClientFormatterSinkProvider(), new SoapServerFormatterSinkProvider());
          ChannelServices.RegisterChannel(httpChannel, secure);

          // The IPv6 channel is tested separately, so it may end up secure while the IPv4 one is
          // not, or the other way round.
          if (Socket.OSSupportsIPv6)
          {
            properties = new Hashtable();
            properties["port"] = 0;
            properties["name"] = channelId + "IpV6";
            secure = this.TestEnsureSecurity(host, port, true);
            properties["secure"] = secure;
            if (secure)
            {
              properties["tokenImpersonationLevel"] = useTransparentProxyScheme ? TokenImpersonationLevel.Impersonation : TokenImpersonationLevel.Identification;
              properties["protectionLevel"] = ProtectionLevel.EncryptAndSign;
            }
            properties["bindTo"] = IPAddress.IPv6Any.ToString();
            httpChannelIpV6 = new HttpChannel(properties, new SoapClientFormatterSinkProvider(), new SoapServerFormatterSinkProvider());
            ChannelServices.RegisterChannel(httpChannelIpV6, secure);
          }

          // GetObject only builds a proxy from the connection string; the server is first
          // contacted when a method is called on that proxy.
          server = (AlfaServer) Activator.GetObject(typeof(AlfaServer), aConnectionString);
        }
        else
        {
          // Any protocol other than exactly "http" (case-sensitive) falls through to TCP channels
          // with the binary formatter.
          IDictionary properties = new Hashtable();
          properties["port"] = 0;
          properties["name"] = channelId;
          bool secure = this.TestEnsureSecurity(host, port, false);
          properties["secure"] = secure;
          if (secure)
          {
            properties["tokenImpersonationLevel"] = useTransparentProxyScheme ? TokenImpersonationLevel.Impersonation : TokenImpersonationLevel.Identification;
            properties["protectionLevel"] = ProtectionLevel.EncryptAndSign;
          }
          properties["bindTo"] = IPAddress.Any.ToString();
          // Setting exclusiveAddressUse to false lets the channel's socket share its address with
          // other sockets.
          properties["exclusiveAddressUse"] = false;
          tcpChannel = new TcpChannel(properties, new BinaryClientFormatterSinkProvider(), new BinaryServerFormatterSinkProvider());
          ChannelServices.RegisterChannel(tcpChannel, secure);

          if (Socket.OSSupportsIPv6)
          {
            properties = new Hashtable();
            properties["port"] = 0;
            properties["name"] = channelId + "IpV6";
            secure = this.TestEnsureSecurity(host, port, true);
            properties["secure"] = secure;
            if (secure)
            {
              properties["tokenImpersonationLevel"] = useTransparentProxyScheme ? TokenImpersonationLevel.Impersonation : TokenImpersonationLevel.Identification;
              properties["protectionLevel"] = ProtectionLevel.EncryptAndSign;
            }
            properties["exclusiveAddressUse"] = false;
            properties["bindTo"] = IPAddress.IPv6Any.ToString();
            tcpChannelIpV6 = new TcpChannel(properties, new BinaryClientFormatterSinkProvider(), new BinaryServerFormatterSinkProvider());
            ChannelServices.RegisterChannel(tcpChannelIpV6, secure);
          }

          server = (AlfaServer) Activator.GetObject(typeof(AlfaServer), aConnectionString);
        }
      }
      catch (Exception ex)
      {
        // Unregisters whatever channels were registered before the failure, then rethrows so the
        // caller still sees the error.
        this.Disconnect();

        throw ex;
      }
    }


    public void Disconnect()
    {
      // Does nothing when no connection state is set, so calling it twice or before Connect has no
      // effect.
      if (server != null || httpChannel != null || httpChannelIpV6 != null || tcpChannel != null || tcpChannelIpV6 != null)
      {
        if (httpChannel != null)
        {
          // Each unregister has its own try, so a failure on one channel is logged and the
          // remaining channels are still released.
          try
          {
            ChannelServices.UnregisterChannel(httpChannel);
          }
          catch (Exception ex)
          {
            LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex, false);
          }
        }

        if (httpChannelIpV6 != null)
        {
          try
          {
            ChannelServices.UnregisterChannel(httpChannelIpV6);
          }
          catch (Exception ex)
          {
            LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex, false);
          }
        }

        if (tcpChannel != null)
        {
          try
          {
            ChannelServices.UnregisterChannel(tcpChannel);
          }
          catch (Exception ex)
          {
            LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex, false);
          }
        }

        if (tcpChannelIpV6 != null)
        {
          try
          {
            ChannelServices.UnregisterChannel(tcpChannelIpV6);
          }
          catch (Exception ex)
          {
            LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex, false);
          }
        }

        // Cleared after all the unregister attempts whatever their outcome, so the next Connect
        // starts from empty fields.
        httpChannel = null;
        httpChannelIpV6 = null;
        tcpChannel = null;
        tcpChannelIpV6 = null;
        server = null;
      }
    }

    /// <summary>
    /// Succeeds if either address family accepts a TCP connection. For example, IPv4 refused but
    /// IPv6 connecting raises nothing, both failing throws the IPv4 error, and without OS IPv6
    /// support an IPv4 failure alone throws. Only SocketException is caught, so other errors
    /// propagate at once.
    /// </summary>
    public void PingServer(string host, int port)
    {
      SocketException exIp4v = null;
      SocketException exIp6v = null;

      //Server Ip4 versioon
      try
      {
        PingServer(host, port, false);
      }
      catch (SocketException ex)
      {
        exIp4v = ex;
      }

      //Server IP6 version
      if (Socket.OSSupportsIPv6)
      {
        try
        {
          PingServer(host, port, true);
        }
        catch (SocketException ex)
        {
          exIp6v = ex;
        }
      }
      
      //Throw exception When both connects fail
      if (exIp4v != null && exIp6v != null) throw exIp4v;
      if (exIp4v != null && !Socket.OSSupportsIPv6) throw exIp4v;
    }

    /// <summary>
    /// Resolves the host, connects to the first address of the requested family and closes the
    /// connection straight away; throws SocketException with NoData when the name has no address of
    /// that family.
    /// </summary>
    internal void PingServer(string host, int port, bool IsIpV6)
    {
      IPAddress ipHostAddress = null;
      IPHostEntry ihe = Dns.GetHostEntry(host);

      foreach (IPAddress addr in ihe.AddressList)
      {
        if ((addr.AddressFamily == AddressFamily.InterNetworkV6) & IsIpV6)
        {
          ipHostAddress = addr;
          break;
        }

        if ((addr.AddressFamily == AddressFamily.InterNetwork) & !IsIpV6)
        {
          ipHostAddress = addr;
          break;
        }
      }

      if (ipHostAddress != null)
      {
        IPEndPoint ipe = new IPEndPoint(ipHostAddress, port);
        // The IPv6 client must be created for the InterNetworkV6 family, because the parameterless
        // constructor gives an IPv4 socket.
        using (TcpClient pingifier = IsIpV6 ? new TcpClient(AddressFamily.InterNetworkV6) : new TcpClient())
        {
          pingifier.Connect(ipe);
        }
      }
      else
      {
        throw new SocketException((int)SocketError.NoData);
      }
    }


    /// <summary>
    /// Requires Connect first; the server writes its reply into the shared message passed by
    /// reference, and that text is returned.
    /// </summary>
    public string Ping()
    {
      message.message = "";
      server.Ping(ref message);
      return message.message;
    }


    public int GetDBConnectionsCount()
    {
      // Cleared so Message does not keep text from an earlier call, even though the count comes
      // back as the return value.
      message.message = "";
      return server.GetDatabaseConnectionsCount();
    }


    public int GetFreeDBConnectionsCount()
    {
      message.message = "";
      return server.GetFreeDatabaseConnectionsCount();
    }


    public void TryDBConnection()
    {
      message.message = "";
      server.TryDBConnection(ref message);

      // Any non-empty text the server leaves in the message counts as a failure and is raised as
      // AlfaCoreException; empty or null means success.
      if (!string.IsNullOrEmpty(message.message)) throw new AlfaCoreException(message.message);
    }


    /// <summary>
    /// Returns whether Negotiate authentication with encryption and signing succeeds against the
    /// host and port over the given family, using the current process credentials. A failure to
    /// resolve, connect or authenticate is logged and gives false instead of an exception.
    /// </summary>
    public bool TestEnsureSecurity(string host, int port, bool IsIpV6)
    {
      bool result = true;
      IPAddress ipHostAddress = null;

      try
      {
        IPHostEntry ihe = Dns.GetHostEntry(host);
        foreach (IPAddress addr in ihe.AddressList)
        {
          if ((addr.AddressFamily == AddressFamily.InterNetworkV6) & IsIpV6)
          {
            ipHostAddress = addr;
            break;
          }
          if ((addr.AddressFamily == AddressFamily.InterNetwork) & !IsIpV6)
          {
            ipHostAddress = addr;
            break;
          }
        }

        if (ipHostAddress != null)
        {
          IPEndPoint ipe = new IPEndPoint(ipHostAddress, port);
          using (TcpClient pingifier = IsIpV6 ? new TcpClient(AddressFamily.InterNetworkV6) : new TcpClient())
          {
            pingifier.Connect(ipe);
            // A zero linger timeout makes closing the client reset the connection at once instead
            // of waiting to send pending data.
            pingifier.LingerState = new LingerOption(true, 0);

            using (NegotiateStream authenticationStream = new NegotiateStream(((Stream)(pingifier.GetStream()))))
            {
              try
              {
                // DefaultCredentials are those of the current security context, and the empty
                // string is passed as the target service name.
                authenticationStream.AuthenticateAsClient((NetworkCredential) CredentialCache.DefaultCredentials, "", ProtectionLevel.EncryptAndSign, TokenImpersonationLevel.Impersonation);
              }
              catch (Exception ex)
              {
                LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex, false);
                result = false;
              }
            }


          }
        }
        
      }
      catch (Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex, false);
        result = false;
      }

      return result;
    }
  }
}
