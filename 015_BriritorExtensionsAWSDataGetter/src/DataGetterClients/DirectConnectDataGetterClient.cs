/*
 * Fetches Direct Connect connections, virtual gateways and virtual interfaces for one region, each
 * with a single request and no paging. Every call follows the same steps: it sends the request and
 * writes the response stream to the service temp file. The unmarshaller then reads that file by
 * path, its items are copied into a fresh result, and the count is logged for the region. Finally,
 * the HTTP response is closed and disposed in a finally block, and the base removes the temp file
 * after each unmarshal.
 */
using System.Collections.Generic;

using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Data.Requests.DirectConnect;
using Briritor.Extensions.AWSDataGetter.Data;
using Briritor.Extensions.AWSDataGetter.Data.Models.DirectConnect;
using Briritor.Extensions.AWSDataGetter.Data.Response.DirectConnect;
using Briritor.Extensions.AWSDataGetter.Unmarshallers.DirectConnect;
using Briritor.Extensions.Helpers;

using QuanoLix;

namespace Briritor.Extensions.AWSDataGetter.DataGetterClients
{
    public class DirectConnectDataGetterClient : DataGetterClient
    {
		public DirectConnectDataGetterClient( IDataGetterRequest request, IDirectConnectClient client )
			: base( request )
		{
			_client = client;
		}

		/// <summary>
		/// Calls the base constructor without the writer and assigns LogWriter afterwards, which
		/// ends in the same state as the base's logging constructor.
		/// </summary>
		public DirectConnectDataGetterClient( IDataGetterRequest request, IDirectConnectClient client, IAlfaLogWriter logWriter )
			: base( request )
		{
			_client = client;
			LogWriter = logWriter;
		}

		public DescribeConnectionsData DescribeConnections()
		{
			var directConnectRequest = new DescribeConnectionsActionRequest();
			
			return DescribeConnections( directConnectRequest );
		}

		/// <summary>
		/// Makes one request only. No continuation token is followed, so the result holds exactly
		/// what the single response contains.
		/// </summary>
		private DescribeConnectionsData DescribeConnections( DescribeConnectionsActionRequest request )
		{
			IHttpWebResponse httpWebResponse = null;

			var result = new DescribeConnectionsData();
			try
			{
					httpWebResponse = _client.DescribeConnections( request );
					// The stream is disposed once it has been saved; the unmarshal step below
					// reads the temp file, not the stream.
					SaveResponseDataToFile( httpWebResponse.GetResponseStream );

					// This uses the path-based unmarshal, so the unmarshaller reads the temp file
					// itself instead of getting the XML-to-JSON dictionary.
					var response = UnmarshallResponseData<DescribeConnectionsResponse>( new DescribeConnectionsUnmarshaller() );
					result.Connections.AddRange( response.Connections );

				// Because result started empty, the logged count equals the number of connections
				// in this one response.
				FileHelper.WriteLogs( string.Format( ExtensionsTr.Tr(Constants.Messages.Info.AWS_IMPORT_SUCCESS_FOR_REGION),
						result.Connections.Count, "Direct Connect Connections", Region ), LogWriter, AlfaLogEntryType.NONE );

				return result;
			}
			finally
			{
				// The null check covers a request that threw before any response was assigned.
				if( httpWebResponse != null )
				{
					httpWebResponse.Close();
					httpWebResponse.Dispose();
				}
			}
		}

		public DescribeVirtualGatewaysData DescribeVirtualGateways()
		{
			var directConnectRequest = new DescribeVirtualGatewaysActionRequest();

			return DescribeVirtualGateways( directConnectRequest );
		}

		/// <summary>
		/// Same single-request sequence as DescribeConnections, applied to virtual gateways.
		/// </summary>
		private DescribeVirtualGatewaysData DescribeVirtualGateways( DescribeVirtualGatewaysActionRequest request )
		{
			IHttpWebResponse httpWebResponse = null;

			var result = new DescribeVirtualGatewaysData();
			try
			{
				httpWebResponse = _client.DescribeVirtualGateways( request );
				SaveResponseDataToFile( httpWebResponse.GetResponseStream );

				var response = UnmarshallResponseData<DescribeVirtualGatewaysResponse>( new DescribeVirtualGatewaysUnmarshaller() );
				result.VirtualGateways.AddRange( response.VirtualGateways );
				
				// Logs the gateway count for the region after the items are copied.
				FileHelper.WriteLogs( string.Format( ExtensionsTr.Tr(Constants.Messages.Info.AWS_IMPORT_SUCCESS_FOR_REGION),
						result.VirtualGateways.Count, "Direct Connect Virtual Gateways", Region ), LogWriter, AlfaLogEntryType.NONE );

				return result;
			}
			finally
			{
				if( httpWebResponse != null )
				{
					httpWebResponse.Close();
					httpWebResponse.Dispose();
				}
			}
		}

		public DescribeVirtualInterfacesData DescribeVirtualInterfaces()
		{
			var directConnectRequest = new DescribeVirtualInterfacesActionRequest();

			return DescribeVirtualInterfaces( directConnectRequest );
		}

		/// <summary>
		/// Same single-request sequence as DescribeConnections, applied to virtual interfaces.
		/// </summary>
		private DescribeVirtualInterfacesData DescribeVirtualInterfaces( DescribeVirtualInterfacesActionRequest request )
		{
			IHttpWebResponse httpWebResponse = null;

			var result = new DescribeVirtualInterfacesData();
			try
			{
				httpWebResponse = _client.DescribeVirtualInterfaces( request );
				SaveResponseDataToFile( httpWebResponse.GetResponseStream );

				var response = UnmarshallResponseData<DescribeVirtualInterfacesResponse>( new DescribeVirtualInterfacesUnmarshaller() );
				result.VirtualInterfaces.AddRange( response.VirtualInterfaces );

				// Logs the interface count for the region after the items are copied.
				FileHelper.WriteLogs( string.Format( ExtensionsTr.Tr(Constants.Messages.Info.AWS_IMPORT_SUCCESS_FOR_REGION),
						result.VirtualInterfaces.Count, "Direct Connect Virtual Interfaces", Region ), LogWriter, AlfaLogEntryType.NONE );

				return result;
			}
			finally
			{
				if( httpWebResponse != null )
				{
					httpWebResponse.Close();
					httpWebResponse.Dispose();
				}
			}
		}

		/// <summary>
		/// Set by either constructor and used by all three describe calls.
		/// </summary>
		private IDirectConnectClient _client;
	}
}
