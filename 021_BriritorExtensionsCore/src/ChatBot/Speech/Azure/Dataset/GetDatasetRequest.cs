/*
 * Builds a GET for one speech-to-text dataset by putting the host and the dataset id, as given,
 * into the URI template; the request has no body.
 */
using System;
using System.Net.Http;

using Briritor.Extensions.Core.ChatBot.Speech.Azure.Common;

namespace Briritor.Extensions.Core.ChatBot.Speech.Azure.Dataset
{
   public class GetDatasetRequest : AzureSpeechRequest
   {
      const string _uriTemplate = "https://{0}/api/speechtotext/v2.0/datasets/{1}";

      public override HttpMethod Method
      {
         get { return HttpMethod.Get; }
      }
      public override string Uri
      {
         get;
         set;
      }

      public GetDatasetRequest(string host, string subsKey, string id) : base(host, subsKey)
      {
         Uri = string.Format(_uriTemplate, host, id);
      }
   }
}
