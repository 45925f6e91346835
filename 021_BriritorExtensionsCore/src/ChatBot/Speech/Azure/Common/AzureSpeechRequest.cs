using System.Net.Http;

namespace Briritor.Extensions.Core.ChatBot.Speech.Azure.Common
{
   /// <summary>
   /// Base of the requests to the speech service: the host and subscription key given to every
   /// request, and the method, address and body that each request sets.
   /// </summary>
   public abstract class AzureSpeechRequest
   {
      /// <summary>
      /// Bare host name of the service; the scheme comes from each request's address template.
      /// </summary>
      public string Host { get; private set; }

      /// <summary>
      /// Key sent with the request to the service.
      /// </summary>
      public string SubscriptionKey { get; private set; }

      public abstract HttpMethod Method { get; }
      public abstract string Uri { get; set; }

      /// <summary>
      /// Body of the request; stays null for requests without a body (GET, DELETE).
      /// </summary>
      public HttpContent Content { get; set; }

      protected AzureSpeechRequest(string host, string subsKey)
      {
         Host = host;
         SubscriptionKey = subsKey;
      }
   }
}
