namespace Briritor.Extensions.Core.ChatBot.Speech.Azure.Common
{
   /// <summary>
   /// A training data set of the speech service: the file uploaded with its name, description,
   /// locale and import kind, and the id the service gives it.
   /// </summary>
   public class AzureSpeechDataset
   {
      public string Id { get; set; }
      public string Name { get; set; }
      public string Description { get; set; }
      public string Locale { get; set; }
      public AzureSpeechDatasetType Type { get; set; }
      public string FilePath { get; set; }
   }
}
