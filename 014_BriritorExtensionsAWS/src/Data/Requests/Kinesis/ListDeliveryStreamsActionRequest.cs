/*
 * Prepares a Firehose ListDeliveryStreams call. The constructors only store an optional exclusive
 * start name and a limit. SetupRequest turns them into the service name, the POST verb, the target
 * and content-type headers, a hand-built JSON body encoded as UTF-8, and finally the endpoint URI,
 * which it sets last because that step reads ServiceName.
 */
using System;
using System.Text;
using System.Globalization;

namespace Briritor.Extensions.AWS.Data.Requests.Kinesis;

   public class ListDeliveryStreamsActionRequest : ServiceActionRequest
   {
	#region Fields
	private string _startDeliveryStreamName;
	private int _limit;
	#endregion

	#region Properties
	protected override string EndpointTemplate => "https://{0}.{1}.amazonaws.com";
	public override HttpResponseType ResponseType => HttpResponseType.JSON;
	public string StartDeliveryStreamName => _startDeliveryStreamName;
	public int Limit => _limit;
      #endregion

	#region Constructors
	public ListDeliveryStreamsActionRequest() : this(string.Empty, 0)
      {
      }

      public ListDeliveryStreamsActionRequest(string startDeliveryStreamName) : this(startDeliveryStreamName, 0)
      {
      }

      public ListDeliveryStreamsActionRequest(int limit) : this(string.Empty, limit)
      {
      }

      public ListDeliveryStreamsActionRequest(string startStreamName, int limit)
      {
		_startDeliveryStreamName = startStreamName;
		_limit = limit;
	}
	#endregion

	#region Methods
	public override void SetupRequest(string region)
      {
		ServiceName = "firehose";
		HttpMethod = HttpVerb.POST;
		Headers["X-Amz-Target"] = "Firehose_20150804.ListDeliveryStreams";
		Headers["Content-Type"] = "application/x-amz-json-1.1";

		var jsonRequest = new StringBuilder();
		jsonRequest.Append("{");

		if (!string.IsNullOrEmpty(_startDeliveryStreamName))
            {
			jsonRequest.Append("\"ExclusiveStartDeliveryStreamName\":")
				.Append("\"")
				.Append(_startDeliveryStreamName)
				.Append("\"");
		}

		// A limit of zero or below, as the parameterless and name-only constructors give, leaves
		// Limit out of the body.
		if (_limit > 0)
            {
			// The comma is written only when the name was written, so name "a" with limit 10 gives
			// {"ExclusiveStartDeliveryStreamName":"a","Limit":10}, and neither gives {}.
			if (!string.IsNullOrEmpty(_startDeliveryStreamName))
			{
				jsonRequest.Append(",");
			}
			jsonRequest.Append("\"Limit\":").Append(_limit);
		}

		jsonRequest.Append("}");
		Content = Encoding.UTF8.GetBytes(jsonRequest.ToString());

		SetupRequestEndpoint(region);
	}

	private void SetupRequestEndpoint(string region)
      {
		var str = string.Format(CultureInfo.InvariantCulture, EndpointTemplate, ServiceName, region);
		Endpoint = new Uri(str);
	}
	#endregion
}
