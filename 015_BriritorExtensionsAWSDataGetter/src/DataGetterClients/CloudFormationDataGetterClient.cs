/*
 * Fetches CloudFormation stacks and stack resources for one region, following NextToken paging
 * until the service returns none. Each page goes through the base class: the HTTP response stream
 * is written to the service temp file, that file is unmarshalled and deleted, and the page's items
 * are appended to one result object. The stack name for the resource listing comes from the
 * request parameters, so ListStackResources depends on the constructor having copied them.
 */
using System.Collections.Generic;

using Briritor.Extensions.AWS.Clients.Interfaces;
using Briritor.Extensions.AWS.Data;
using Briritor.Extensions.AWS.Data.Requests.CloudFormation;
using Briritor.Extensions.AWSDataGetter.Data;
using Briritor.Extensions.AWSDataGetter.Data.Models.CloudFormation;
using Briritor.Extensions.AWSDataGetter.Data.Response.CloudFormation;
using Briritor.Extensions.AWSDataGetter.Unmarshallers.CloudFormation;
using Briritor.Extensions.Helpers;

using QuanoLix;

namespace Briritor.Extensions.AWSDataGetter.DataGetterClients
{
    public class CloudFormationDataGetterClient : DataGetterClient
	{
		public CloudFormationDataGetterClient( IDataGetterRequest request, ICloudFormationClient client ) : base( request )
		{
			_client = client;

            // The base setter keeps this only when it is a Dictionary<string, object>; any other
            // IDictionary leaves Parameters null.
            Parameters = request.Parameters;
        }

        public CloudFormationDataGetterClient( IDataGetterRequest request, ICloudFormationClient client, IAlfaLogWriter logWriter )
			: base( request, logWriter )
		{
			_client = client;

            Parameters = request.Parameters;
        }

		public DescribeStacksData DescribeStacks()
		{
			var cloudFormationRequest = new DescribeStacksActionRequest();
			return DescribeStacks( cloudFormationRequest );
		}

		private DescribeStacksData DescribeStacks( DescribeStacksActionRequest request )
		{
			IHttpWebResponse httpWebResponse = null;
			var result = new DescribeStacksData();

			try
			{
				do
				{
					// Closes the previous page's response before the next request is sent. On the
					// first pass the reference is null and nothing happens.
					httpWebResponse?.Close();
					httpWebResponse?.Dispose();
					httpWebResponse = _client.DescribeStacks( request );
					// The stream must be written to the temp file before unmarshalling, because
					// the unmarshal step reads that same file and then deletes it.
					SaveResponseDataToFile( httpWebResponse.GetResponseStream );

					var response = UnmarshallXmlResponseData<DescribeStacksResponse>( new DescribeStacksUnmarshaller( Region ) );

					// Pages are appended in request order, so the result holds every stack from
					// all pages.
					result.Stacks.AddRange( response.Stacks );

					// A fresh request carries only the token. When a response has no token, that
					// page is still appended and the loop then stops; for example, tokens "t1"
					// then null mean two calls and one combined list.
					request = new DescribeStacksActionRequest();
					request.NextToken = response.NextToken;
				} while( request.NextToken != null );

				// Logs the total stack count for the region once all pages are in.
				FileHelper.WriteLogs( string.Format( ExtensionsTr.Tr(Constants.Messages.Info.AWS_IMPORT_SUCCESS_FOR_REGION),
						result.Stacks.Count, "Cloud Formation Stacks", Region ), LogWriter, AlfaLogEntryType.NONE );
				return result;
			}
			finally
			{
				// Each earlier page's response is closed before the next request; the last one is
				// closed here.
				if( httpWebResponse != null )
				{
					httpWebResponse.Close();
					httpWebResponse.Dispose();
				}
			}
		}

		public ListStackResourcesData ListStackResources()
		{
			// A StackName parameter replaces any name kept from an earlier call. Without one,
			// _stackName keeps its previous value.
			if( Parameters.TryGetValue( "StackName", out var parameter ) )
				_stackName = parameter.ToString();

			// With no stack name at all, no request is sent and the caller gets null rather than
			// an empty result.
			if( string.IsNullOrEmpty( _stackName ) )
				return null;

			var cloudFormationRequest = new ListStackResourcesActionRequest( _stackName );

			return ListStackResources( cloudFormationRequest );
		}


		private ListStackResourcesData ListStackResources( ListStackResourcesActionRequest request )
		{
			IHttpWebResponse httpWebResponse = null;

			var result = new ListStackResourcesData();
			try
			{
				do
				{
					httpWebResponse?.Close();
					httpWebResponse?.Dispose();
					httpWebResponse = _client.ListStackResources( request );
					SaveResponseDataToFile( httpWebResponse.GetResponseStream );

					// The same stack name goes to the unmarshaller and to every page request, so
					// all pages describe one stack.
					var response = UnmarshallXmlResponseData<ListStackResourcesResponse>( new ListStackResourcesUnmarshaller( Region, _stackName ) );
					result.StackResourceSummaries.AddRange( response.StackResourceSummaries );

					request = new ListStackResourcesActionRequest( _stackName );
					request.NextToken = response.NextToken;
				} while( request.NextToken != null );

				// Unlike DescribeStacks, this path writes no success log.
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

		private ICloudFormationClient _client;
		/// <summary>
		/// Persists across calls, so a later ListStackResources call without a StackName parameter
		/// reuses it.
		/// </summary>
		private string _stackName;
	}
}
