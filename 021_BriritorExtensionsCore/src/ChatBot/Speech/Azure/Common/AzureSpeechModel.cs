using System;

namespace Briritor.Extensions.Core.ChatBot.Speech.Azure.Common
{
   /// <summary>
   /// A language model of the speech service, as listed by the service (GetModelsUnmarshaller) or
   /// sent to create one (CreateModelMarshaller).
   /// </summary>
   public class AzureSpeechModel
   {
      public string Id { get; set; }
      public string Name { get; set; }
      public string Description { get; set; }
      public string Locale { get; set; }
      /// <summary>
      /// The service's model kind text, for example "Language".
      /// </summary>
      public string Kind { get; set; }
      public AzureSpeechOperationStatus Status { get; set; }
      public DateTime CreatedDate { get; set; }
      public DateTime LastActionDate { get; set; }
   }
}
