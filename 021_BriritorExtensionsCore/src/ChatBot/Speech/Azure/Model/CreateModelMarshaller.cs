using System;
using System.Text;
using Newtonsoft.Json;

using Briritor.Extensions.Core.ChatBot.Speech.Azure.Common;

namespace Briritor.Extensions.Core.ChatBot.Speech.Azure.Model
{
   /// <summary>
   /// Builds the JSON body for creating a language model from one base model and one dataset.
   /// Locale, name and description go in as JSON string literals, quoted and escaped.
   /// </summary>
   public class CreateModelMarshaller
   {
      public String Marshall(string baseModelId, string datasetId, AzureSpeechModel model)
      {
         StringBuilder a = new StringBuilder();
         // The model kind is always "Language"; only the base model id varies.
         a.Append("{\"modelKind\":\"Language\",\"baseModel\":{\"id\":\"").Append(baseModelId).Append("\"},");
         a.Append("\"datasets\":[{\"id\":\"").Append(datasetId).Append("\"}],");
         a.Append("\"locale\":").Append(JsonConvert.ToString(model.Locale)).Append(",");
         a.Append("\"name\": ").Append(JsonConvert.ToString(model.Name)).Append(",");
         a.Append("\"description\": ").Append(JsonConvert.ToString(model.Description)).Append("}");

         return a.ToString();
      }
   }
}
