/*
 * Builds a GET for one speech endpoint. Its URI is the same as the delete request's, with host and
 * id filled in as given, and only the HTTP method differs.
 */
using System;
using System.Net.Http;

using Briritor.Extensions.Core.ChatBot.Speech.Azure.Common;

namespace Briritor.Extensions.Core.ChatBot.Speech.Azure.Endpoint
{
   public class GetEndpointRequest : AzureSpeechRequest
   {
      const string _uriTemplate = "https://{0}/api/speechtotext/v2.0/endpoints/{1}";

      public override HttpMethod Method
      {
         get { return HttpMethod.Get; }
      }
      public override string Uri
      {
         get;
         set;
      }

      public GetEndpointRequest(string host, string subsKey, string id) : base(host, subsKey)
      {
         Uri = string.Format(_uriTemplate, host, id);
      }
   }
}
