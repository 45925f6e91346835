/*
 * Builds a GET for the whole models collection on the given host. It uses the create request's
 * path, but with no id and no body.
 */
using System;
using System.Net.Http;

using Briritor.Extensions.Core.ChatBot.Speech.Azure.Common;

namespace Briritor.Extensions.Core.ChatBot.Speech.Azure.Model
{
   public class GetModelsRequest : AzureSpeechRequest
   {
      const string _uriTemplate = "https://{0}/api/speechtotext/v2.0/models";

      public override HttpMethod Method
      {
         get { return HttpMethod.Get; }
      }
      public override string Uri
      {
         get;
         set;
      }

      public GetModelsRequest(string host, string subsKey) : base(host, subsKey)
      {
         Uri = string.Format(_uriTemplate, host);
      }
   }
}
