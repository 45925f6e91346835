/*
 * Builds a DELETE for one speech endpoint, identified by the id placed after the endpoints path on
 * the given host. It sends no body, and the subscription key goes only to the base constructor.
 */
using System;
using System.Net.Http;

using Briritor.Extensions.Core.ChatBot.Speech.Azure.Common;

namespace Briritor.Extensions.Core.ChatBot.Speech.Azure.Endpoint
{
   public class DeleteEndpointRequest : AzureSpeechRequest
   {
      const string _uriTemplate = "https://{0}/api/speechtotext/v2.0/endpoints/{1}";

      public override HttpMethod Method
      {
         get { return HttpMethod.Delete; }
      }
      public override string Uri
      {
         get;
         set;
      }

      public DeleteEndpointRequest(string host, string subsKey, string id) : base(host, subsKey)
      {
         Uri = string.Format(_uriTemplate, host, id);
      }
   }
}
