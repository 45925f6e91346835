using System;
using System.Text;

using Briritor.Extensions.Core.ChatBot.Speech.Azure.Common;

namespace Briritor.Extensions.Core.ChatBot.Speech.Azure.Endpoint
{
   /// <summary>
   /// Builds the JSON body for a recognition endpoint that serves exactly one model.
   /// </summary>
   public class CreateEndpointMarshaller
   {
      public String Marshall(string modelId, AzureSpeechEndpoint endpoint)
      {
         StringBuilder a = new StringBuilder();
         a.Append("{\"models\":[{\"id\": \"").Append(modelId).Append("\"}],");
         // Concurrent recognitions is always 1 and content logging is always off; the endpoint
         // object does not set these.
         a.Append("\"concurrentRecognitions\": 1,");
         a.Append("\"contentLoggingEnabled\": false,");
         // Locale, name and description go in as raw text, with no JSON escaping.
         a.Append("\"locale\":\"").Append(endpoint.Locale).Append("\",");
         a.Append("\"name\": \"").Append(endpoint.Name).Append("\",");
         a.Append("\"description\": \"").Append(endpoint.Description).Append("\"}");

         return a.ToString();
      }
   }
}
