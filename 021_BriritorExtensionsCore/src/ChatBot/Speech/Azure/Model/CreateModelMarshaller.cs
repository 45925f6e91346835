using System;
using System.Text;

using Briritor.Extensions.Core.ChatBot.Speech.Azure.Common;

namespace Briritor.Extensions.Core.ChatBot.Speech.Azure.Model
{
   /// <summary>
   /// Builds the JSON body for creating a language model from one base model and one dataset.
   /// Values go in as raw text, so a quote or backslash in a name or description changes the JSON.
   /// </summary>
   public class CreateModelMarshaller
   {
      public String Marshall(string baseModelId, string datasetId, AzureSpeechModel model)
      {
         StringBuilder a = new StringBuilder();
         // The model kind is always "Language"; only the base model id varies.
         a.Append("{\"modelKind\":\"Language\",\"baseModel\":{\"id\":\"").Append(baseModelId).Append("\"},");
         a.Append("\"datasets\":[{\"id\":\"").Append(datasetId).Append("\"}],");
         a.Append("\"locale\":\"").Append(model.Locale).Append("\",");
         a.Append("\"name\": \"").Append(model.Name).Append("\",");
         a.Append("\"description\": \"").Append(model.Description).Append("\"}");

         return a.ToString();
      }
   }
}
