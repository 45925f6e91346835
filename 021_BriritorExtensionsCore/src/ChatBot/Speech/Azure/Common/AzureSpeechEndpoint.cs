namespace Briritor.Extensions.Core.ChatBot.Speech.Azure.Common
{
   /// <summary>
   /// A recognition endpoint of the speech service, as read from the service's reply
   /// (GetEndpointUnmarshaller) or sent to create one (CreateEndpointMarshaller). Each URL
   /// property holds the address of one AzureSpeechEndpointUrlType.
   /// </summary>
   public class AzureSpeechEndpoint
   {
      public string Id { get; set; }
      public string Name { get; set; }
      public string Description { get; set; }
      public string Locale { get; set; }
      /// <summary>
      /// The service's endpoint kind text.
      /// </summary>
      public string Kind { get; set; }
      public AzureSpeechOperationStatus Status { get; set; }
      public int ConcurrentRecognitions { get; set; }

      public string HttpRestInteractiveUrl { get; set; }
      public string HttpRestDictationUrl { get; set; }
      public string ClientWebSocketUrl { get; set; }
      public string ClientWebSocketContinuousUrl { get; set; }
      public string ServiceWebSocketUrl { get; set; }
      public string ServiceWebSocketContinuousUrl { get; set; }
      public string UniversalWebSocketInteractiveUrl { get; set; }
      public string UniversalWebSocketConversationUrl { get; set; }
      public string UniversalWebSocketDictationUrl { get; set; }
   }
}
