/*
 * Reads the JSON for a single speech endpoint into an AzureSpeechEndpoint by walking a streaming
 * reader's tokens. The private walk fills the _response field, and at endpointUrls it hands the
 * same reader to UnmarshallUrls, which fills that object's URL fields and then returns to the
 * walk.
 */
using System;
using QuanoLix;
using System.IO;
using Newtonsoft.Json;

using Briritor.Extensions.Core.ChatBot.Speech.Azure.Common;

namespace Briritor.Extensions.Core.ChatBot.Speech.Azure
{
   public class GetEndpointUnmarshaller
   {
      /// <summary>
      /// The readers are disposed before the result is returned. The endpoint object is a field, so
      /// a second call on one instance fills and returns the same object.
      /// </summary>
      public AzureSpeechEndpoint Unmarshall(string json)
      {
         using (StringReader sr = new StringReader(json))
         using (AlfaJsonReader reader = new AlfaJsonReader(sr))
            Unmarshall(reader);

         return _response;
      }

      private void Unmarshall(AlfaJsonReader reader)
      {
         // The depth on entry marks the object this loop owns. Only an object end at that same
         // depth stops it, so the ends of deeper objects are read past.
         int depth = reader.Depth;
         while (reader.Read())
         {
            if (reader.IsObjectEnd && reader.Depth == depth)
               break;

            if (!reader.IsProperty)
               continue;

            // Names are lowered with the invariant culture, so endpointKind and EndpointKind both
            // reach the first case; unknown names fall through to the next token.
            switch (reader.Value.ToString().ToLowerInvariant())
            {
               case "endpointkind":
                  _response.Kind = reader.ReadAsString();
                  continue;
               case "id":
                  _response.Id = reader.ReadAsString();
                  continue;
               case "locale":
                  _response.Locale = reader.ReadAsString();
                  continue;
               case "name":
                  _response.Name = reader.ReadAsString();
                  continue;
               case "description":
                  _response.Description = reader.ReadAsString();
                  continue;
               case "status":
                  // Enum.Parse is case-sensitive here, and a status text naming no member throws,
                  // which ends the whole parse.
                  _response.Status = (AzureSpeechOperationStatus)Enum.Parse(typeof(AzureSpeechOperationStatus), reader.ReadAsString());
                  continue;
               case "concurrentrecognitions":
                  _response.ConcurrentRecognitions = Convert.ToInt32(reader.ReadAsString());
                  continue;
               case "endpointurls":
                  UnmarshallUrls(reader);
                  continue;
               case "models":
                  // The models array is skipped whole. Otherwise the loop would walk into its
                  // objects, and their id or name properties would overwrite the endpoint's own.
                  reader.Skip();
                  continue;
            }
         }
      }
      private void UnmarshallUrls(AlfaJsonReader reader)
      {
         // This uses the same depth rule, taken where endpointUrls was read, so the loop stops at
         // the matching object end and control goes back to the outer walk.
         int depth = reader.Depth;
         while (reader.Read())
         {
            if (reader.IsObjectEnd && reader.Depth == depth)
               break;

            if (!reader.IsProperty)
               continue;

            switch (reader.Value.ToString().ToLowerInvariant())
            {
               case "httprestinteractive":
                  _response.HttpRestInteractiveUrl = reader.ReadAsString();
                  continue;
               case "httprestdictation":
                  _response.HttpRestDictationUrl = reader.ReadAsString();
                  continue;
               case "clientwebsocket":
                  _response.ClientWebSocketUrl = reader.ReadAsString();
                  continue;
               case "clientwebsocketcontinuous":
                  _response.ClientWebSocketContinuousUrl = reader.ReadAsString();
                  continue;
               case "servicewebsocket":
                  _response.ServiceWebSocketUrl = reader.ReadAsString();
                  continue;
               case "servicewebsocketcontinuous":
                  _response.ServiceWebSocketContinuousUrl = reader.ReadAsString();
                  continue;
               case "universalwebsocketinteractive":
                  _response.UniversalWebSocketInteractiveUrl = reader.ReadAsString();
                  continue;
               case "universalwebsocketconversation":
                  _response.UniversalWebSocketConversationUrl = reader.ReadAsString();
                  continue;
               case "universalwebsocketdictation":
                  _response.UniversalWebSocketDictationUrl = reader.ReadAsString();
                  continue;
            }
         }
      }
      private AzureSpeechEndpoint _response = new AzureSpeechEndpoint();
   }
}
