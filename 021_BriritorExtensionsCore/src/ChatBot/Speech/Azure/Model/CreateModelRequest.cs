/*
 * Builds a POST to the models collection that asks for a new language model built from one base
 * model and one dataset. The JSON body comes from CreateModelMarshaller and is sent as UTF-8
 * application/json.
 */
using System;
using System.Text;
using System.Net.Http;

using Briritor.Extensions.Core.ChatBot.Speech.Azure.Common;

namespace Briritor.Extensions.Core.ChatBot.Speech.Azure.Model
{
   public class CreateModelRequest : AzureSpeechRequest
   {
      const string _uriTemplate = "https://{0}/api/speechtotext/v2.0/models";

      public override HttpMethod Method
      {
         get { return HttpMethod.Post; }
      }
      public override string Uri
      {
         get;
         set;
      }

      public CreateModelRequest(string host, string subsKey, string baseModelid, string datasetId, AzureSpeechModel model) : 
         base(host, subsKey)
      {
         Uri = string.Format(_uriTemplate, host);

         // Both ids go to the marshaller unchanged and land in the JSON between quotes without
         // escaping.
         CreateModelMarshaller marshaller = new CreateModelMarshaller();
         string json = marshaller.Marshall(baseModelid, datasetId, model);

         Content = new StringContent(json, Encoding.UTF8, "application/json");
      }
   }
}
