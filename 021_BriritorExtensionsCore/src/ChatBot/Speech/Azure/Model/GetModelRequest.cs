/*
 * Builds a GET for a single speech model, with host and model id filled into the URI template as
 * given. It sends no body, and the list request differs only by dropping the id.
 */
using System;
using System.Net.Http;

using Briritor.Extensions.Core.ChatBot.Speech.Azure.Common;

namespace Briritor.Extensions.Core.ChatBot.Speech.Azure.Model
{
   public class GetModelRequest : AzureSpeechRequest
   {
      const string _uriTemplate = "https://{0}/api/speechtotext/v2.0/models/{1}";

      public override HttpMethod Method
      {
         get { return HttpMethod.Get; }
      }
      public override string Uri
      {
         get;
         set;
      }

      public GetModelRequest(string host, string subsKey, string id) : base(host, subsKey)
      {
         Uri = string.Format(_uriTemplate, host, id);
      }
   }
}
