/*
 * Prepares a Kinesis ListStreams call in the same way as the Firehose listing request, except that
 * the JSON body comes from serializing a parameters object with JsonHelper instead of from string
 * building. SetupRequest copies only the present values into that object and encodes the result as
 * UTF-8. It sets the endpoint last because that step reads ServiceName.
 */
using System;
using System.Text;
using System.Globalization;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.AWS.Data.Requests.Kinesis;

   public class ListStreamsActionRequest : ServiceActionRequest
   {
	#region Fields
	private string _startStreamName;
	private int _limit;
	/// <summary>
	/// This object is created once per request object, and SetupRequest assigns its fields but
	/// never clears them.
	/// </summary>
	private ListStreamsActionRequestParameters _parameters = new ListStreamsActionRequestParameters();
	#endregion

	#region Properties
	protected override string EndpointTemplate => "https://{0}.{1}.amazonaws.com";
	public override HttpResponseType ResponseType => HttpResponseType.JSON;
	public string StartStreamName => _startStreamName;
	public int Limit => _limit;
      #endregion

	#region Constructors
	public ListStreamsActionRequest() : this(string.Empty, 0)
      {
      }

      public ListStreamsActionRequest(string startStreamName) : this(startStreamName, 0)
      {
      }

      public ListStreamsActionRequest(int limit) : this(string.Empty, limit)
      {
      }

      public ListStreamsActionRequest(string startStreamName, int limit)
      {
		_startStreamName = startStreamName;
		_limit = limit;
	}
	#endregion

	#region Methods
	public override void SetupRequest(string region)
      {
		ServiceName = "kinesis";
		HttpMethod = HttpVerb.POST;
		Headers["X-Amz-Target"] = "Kinesis_20131202.ListStreams";
		Headers["Content-Type"] = "application/x-amz-json-1.1";

		// A null or empty start name, or a limit of zero or below, leaves the matching parameter
		// untouched.
		if (!string.IsNullOrEmpty(_startStreamName))
            {
			_parameters.ExclusiveStartStreamName = _startStreamName;
		}
		if (_limit > 0)
            {
			_parameters.Limit = _limit;
		}
		var requestBody = JsonHelper.SerializeObject(_parameters);
		Content = Encoding.UTF8.GetBytes(requestBody.ToString());

		SetupRequestEndpoint(region);
	}

	private void SetupRequestEndpoint(string region)
      {
		var str = string.Format(CultureInfo.InvariantCulture, EndpointTemplate, ServiceName, region);
		Endpoint = new Uri(str);
	}
	#endregion
}
