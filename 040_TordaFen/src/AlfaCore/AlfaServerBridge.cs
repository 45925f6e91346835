/*
 * Client-side wrapper around an AlfaServer that handles each remote call the same way. It clears
 * the shared AlfaServerMessage from the model source, passes it by ref to the server, and turns a
 * non-empty message field into an exception. HandShake replaces the default transfer buffer size
 * and sets the model source's database driver from the server's answers. Large results can arrive
 * in chunks: GetServerStatistic hands the first chunk to RecieveBuffer, which pulls the rest
 * through ReadBuffer until the chunk receiver reports completion. The connect and disconnect
 * methods always throw NGT_NotImplementedException.
 */
using System;

using MibeNor;
using ObveVo;

using QuanoLix;
using ObdaLix;
using AlfaCore.Authentication;
using Newtonsoft.Json;
using Microsoft.Extensions.DependencyInjection;
using AlfaCore.Infrastructure;

namespace AlfaCore
{
	public class AlfaServerBridge
	{
		internal IAlfaApplicationServer _server;
		AlfaServer server;

		AlfaModelSource ms;
		/// <summary>
		/// One message object is reused for every call, and the calling methods clear it first, so
		/// its contents hold only until the next call.
		/// </summary>
		AlfaServerMessage serverMsg;
	    private DateTime serverShutDownTime = DateTime.MinValue;
		/// <summary>
		/// Chunk size in bytes handed to AlfaBufferReciever; it stays at 4 MB until HandShake
		/// replaces it with the server's option.
		/// </summary>
		private int transferBufferSize = 4*1024*1024;
	    private DateTime broadcastMsgStamp=DateTime.MinValue;
	    private string serverLocalTime = "";

		public AlfaServerBridge(AlfaModelSource aMS)
		{
			ms = aMS;
			serverMsg = new AlfaServerMessage(ms);
		}

        /// <summary>
        /// Leaves ms and serverMsg null, so the methods that call the server need the other
        /// constructor.
        /// </summary>
        public AlfaServerBridge()
        {
        }

        public int TestServerThreads()
        {
            return server.TestServerThreads();
        }

        public string GetServerStamp()
	    {
	        return serverMsg.serverStamp;
	    }

	    public AlfaServer Server
	    {
	        get { return server;}
	    }

		public void Connect(AlfaMSAlias msAlias, bool bReadMetaModel)
		{
			throw new NGT_NotImplementedException(".Net Remoting is not supported");
		}

		public void ConnectServer(AlfaMSAlias msAlias)
		{
		    throw new NGT_NotImplementedException(".Net Remoting is not supported");
		}

		public void Disconnect()
		{
            throw new NGT_NotImplementedException(".Net Remoting is not supported");
		}

		public void HandShake()
		{
			serverMsg.Clear(ms);
			// Sends the client runtime version; any text the server returns in message is raised
			// as AlfaHandShakeException.
			server.HandShake(ref serverMsg, AlfaRunTimeEnv.version);
			
			if (serverMsg.message != "")
			{
				throw new AlfaHandShakeException(serverMsg.message);
			}

			AlfaServerOptions options = GetServerOptions();
			// The option is in megabytes: a value of 4 gives 4 * 1024 * 1024 = 4,194,304 bytes.
			transferBufferSize = (int)(options.TransferBufferSize * 1024 * 1024);
			ms.DatabaseDriver = (AlfaDbDriverType)server.GetServerDatabaseDriver();
		}

		public AlfaServerSettings GetServerSettings()
		{
			serverMsg.Clear(ms);
			AlfaServerSettings settings = server.GetServerSettings(ref serverMsg);

			// A null result is the failure signal, and the message text becomes the exception.
			if (settings == null)
			{
				throw new AlfaCoreException(serverMsg.message);
			}

			return settings;
		}

		public bool SetServerSettings(AlfaServerSettings aSettings)
		{
			serverMsg.Clear(ms);
			// A false answer from the server becomes an exception, so the method only ever returns
			// true.
			if (!server.SetServerSettings(ref serverMsg, aSettings))
			{
				throw new AlfaCoreException(serverMsg.message);
			}

			return true;
		}

		public AlfaDataSet GetServerStatistic()
		{
			serverMsg.Clear(ms);
			byte[] arr = server.GetStatisticRemote(ref serverMsg);

			// Throws on a server error before the payload is touched, and records the shutdown
			// time, broadcast stamp and local time the server reported.
			CheckServerResponse();

			arr = RecieveBuffer(serverMsg, arr);
			// When there is no payload, the method returns an empty data set rather than null.
			if (arr == null)
				return new AlfaDataSet();

			using (AlfaBuffer b = new AlfaBuffer(arr))
			{
				b.Position = 0;
				AlfaDataSet ds = new AlfaDataSet();
				ds.GetFromBuffer(b);
				ds.ModelSource = this.ms;

				return ds;
			}
		}

	    /// <summary>
	    /// These values are refreshed only by CheckServerResponse and stay at DateTime.MinValue or
	    /// empty until a call passes through it.
	    /// </summary>
	    public DateTime ServerShutDownTime
		{
            get { return serverShutDownTime; }
		}

        public DateTime BroadcastMsgStamp
        {
            get { return broadcastMsgStamp; }
        }

        public string ServerLocalTime
        {
            get { return serverLocalTime; }
        }

		private void CheckServerResponse()
		{
			if (serverMsg.message != "")
			{
                throw new AlfaCoreException(serverMsg.message);
			}

            serverShutDownTime = serverMsg.serverShutDownTime;
            broadcastMsgStamp = serverMsg.broadcastMsgStamp;
	        serverLocalTime = serverMsg.serverLocalTime;
		}

		private byte[] SendBuffer(AlfaServerMessage msg, byte[] bytes)
		{
			return bytes;
		}

		private byte[] RecieveBuffer(AlfaServerMessage msg, byte[] firstChunk)
		{
			if (firstChunk == null)
			{
				return null;
			}
			// An empty bufferGuid means the server sent everything in the first chunk.
			if (msg.bufferGuid == "")
			{
				return firstChunk;
			}

			// Guid and size are copied out first because msg is normally the same object as
			// serverMsg, and Clear below resets both fields.
			string guid = msg.bufferGuid;
			int count = msg.bufferSize;
			AlfaBufferReciever br = new AlfaBufferReciever(guid, count, transferBufferSize);
			br.SetNextChunk(firstChunk);

			// take next chunks
			serverMsg.Clear(ms);
			do
			{
				// Set on each pass because the ref call may replace serverMsg with the server's
				// copy.
				serverMsg.bufferGuid = br.Guid;
				byte[] nextChunk = server.ReadBuffer(ref serverMsg);
				if (serverMsg.message != "")
				{
					throw new AlfaCoreException(serverMsg.message);
				}
				// A server error on any chunk aborts the whole transfer with AlfaCoreException.
				br.SetNextChunk(nextChunk);
			} while (!br.IsRecieveComplete);

			return br.GetBuffer();
		}

		public AlfaCore.Authentication.AuthConfiguration GetAuthConfiguration(string msAlias)
		{
			serverMsg.Clear(ms);
			AlfaCore.Authentication.AuthConfiguration result = server.GetAuthConfiguration(ref serverMsg, msAlias);

			// Unlike the other calls, a message of only whitespace is not treated as an error
			// here.
			if (!string.IsNullOrWhiteSpace(serverMsg.message))
			{
				throw new AlfaCoreException(serverMsg.message);
			}

			return result;
		}

		public AlfaServerOptions GetServerOptions()
		{
			serverMsg.Clear(ms);
			// The message field is not inspected; the result is returned as the server gave it.
			AlfaServerOptions result = server.GetServerOptions(ref serverMsg);
			return result;
		}

	};
}
