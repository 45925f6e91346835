/*
 * Builds a POST to the endpoints collection whose body is the JSON from CreateEndpointMarshaller,
 * sent as UTF-8 with an application/json content type. The host fills the URI template and is also
 * passed to the base.
 */
using System;
using System.Text;
using System.Net.Http;

using Briritor.Extensions.Core.ChatBot.Speech.Azure.Common;

namespace Briritor.Extensions.Core.ChatBot.Speech.Azure.Endpoint
{
   public class CreateEndpointRequest : AzureSpeechRequest
   {
      const string _uriTemplate = "https://{0}/api/speechtotext/v2.0/endpoints";

      public override HttpMethod Method
      {
         get { return HttpMethod.Post; }
      }
      public override string Uri
      {
         get;
         set;
      }

      public CreateEndpointRequest(string host, string subsKey, string modelId, AzureSpeechEndpoint endpoint) : base(host, subsKey)
      {
         Uri = string.Format(_uriTemplate, host);
         
         // The marshaller holds no state, so a fresh one per request is enough.
         CreateEndpointMarshaller marshaller = new CreateEndpointMarshaller();
         string json = marshaller.Marshall(modelId, endpoint);

         Content = new StringContent(json, Encoding.UTF8, "application/json");
      }
   }
}
