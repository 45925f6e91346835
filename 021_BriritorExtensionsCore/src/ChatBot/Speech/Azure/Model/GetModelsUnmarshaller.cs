/*
 * Reads a JSON array of speech models into a list. The outer walk finds each object start and
 * hands the shared reader to UnmarshallModel, which consumes that object and appends one
 * AzureSpeechModel to _response.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using System.IO;
using Newtonsoft.Json;

using Briritor.Extensions.Core.ChatBot.Speech.Azure.Common;

namespace Briritor.Extensions.Core.ChatBot.Speech.Azure.Model
{
   public class GetModelsUnmarshaller
   {
      /// <summary>
      /// The list is a field, so each call on the same instance adds to and returns the same list.
      /// </summary>
      public List<AzureSpeechModel> Unmarshall(string json)
      {
         using (StringReader sr = new StringReader(json))
         using (AlfaJsonReader reader = new AlfaJsonReader(sr))
            Unmarshall(reader);

         return _response;
      }

      private void Unmarshall(AlfaJsonReader reader)
      {
         // The loop stops only at an array end at the entry depth. Each object start found before
         // that becomes one model.
         int depth = reader.Depth;
         while (reader.Read())
         {
            if (reader.IsArrayEnd && reader.Depth == depth)
               break;

            if (!reader.IsObjectStart)
               continue;

            UnmarshallModel(reader);
         }
      }
      private void UnmarshallModel(AlfaJsonReader reader)
      {
         int depth = reader.Depth;
         AzureSpeechModel model = new AzureSpeechModel();

         while (reader.Read())
         {
            if (reader.IsObjectEnd && reader.Depth == depth)
               break;

            if (!reader.IsProperty)
               continue;

            switch (reader.Value.ToString().ToLowerInvariant())
            {
               case "modelkind":
                  model.Kind = reader.ReadAsString();
                  continue;
               case "basemodel":
                  // baseModel and datasets are skipped whole because their objects hold id
                  // properties that would otherwise overwrite the model's own id.
                  reader.Skip();
                  continue;
               case "datasets":
                  reader.Skip();
                  continue;
               case "id":
                  model.Id = reader.ReadAsString();
                  continue;
               case "status":
                  // A status name that matches no member makes Enum.Parse throw and ends the whole
                  // parse.
                  model.Status = (AzureSpeechOperationStatus)Enum.Parse(typeof(AzureSpeechOperationStatus), reader.ReadAsString());
                  continue;
               case "locale":
                  model.Locale = reader.ReadAsString();
                  continue;
               case "name":
                  model.Name = reader.ReadAsString();
                  continue;
               case "description":
                  model.Description = reader.ReadAsString();
                  continue;
               case "createddatetime":
                  // DateTime.Parse reads the text with the current culture, and text it cannot
                  // read throws.
                  model.CreatedDate = DateTime.Parse(reader.ReadAsString());
                  continue;
               case "lastactiondatetime":
                  model.LastActionDate = DateTime.Parse(reader.ReadAsString());
                  continue;
            }
         }

         // A model is added even if none of its properties matched, which leaves its fields at
         // their defaults.
         _response.Add(model);
      }
      private List<AzureSpeechModel> _response = new List<AzureSpeechModel>();
   }
}
