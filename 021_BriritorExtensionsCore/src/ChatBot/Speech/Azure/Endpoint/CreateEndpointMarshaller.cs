/*
 * Turns a model id and an endpoint's locale, name and description into the JSON body for creating
 * a speech endpoint, written by hand with a StringBuilder.
 */
using System;
using System.Text;
using Newtonsoft.Json;

using Briritor.Extensions.Core.ChatBot.Speech.Azure.Common;

namespace Briritor.Extensions.Core.ChatBot.Speech.Azure.Endpoint
{
   public class CreateEndpointMarshaller
   {
      public String Marshall(string modelId, AzureSpeechEndpoint endpoint)
      {
         StringBuilder a = new StringBuilder();
         // modelId is appended raw between quotes, so it must already be JSON-safe. Concurrency is
         // fixed at 1 and content logging is off.
         a.Append("{\"models\":[{\"id\": \"").Append(modelId).Append("\"}],");
         a.Append("\"concurrentRecognitions\": 1,");
         a.Append("\"contentLoggingEnabled\": false,");
         // Locale, name and description go in as JSON string literals, quoted and escaped.
         a.Append("\"locale\":").Append(JsonConvert.ToString(endpoint.Locale)).Append(",");
         a.Append("\"name\": ").Append(JsonConvert.ToString(endpoint.Name)).Append(",");
         a.Append("\"description\": ").Append(JsonConvert.ToString(endpoint.Description)).Append("}");

         return a.ToString();
      }
   }
}
