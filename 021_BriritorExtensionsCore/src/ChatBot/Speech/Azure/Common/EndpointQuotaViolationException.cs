using System;

namespace Briritor.Extensions.Core.ChatBot.Speech.Azure.Common
{
   /// <summary>
   /// The speech service refused to create an endpoint because the subscription's endpoint quota
   /// is used up; no endpoint was created.
   /// </summary>
   public class EndpointQuotaViolationException : Exception
   {
      public EndpointQuotaViolationException(string message, Exception innerException) : base(message, innerException)
      {
      }
   }
}
