/*
 * Declares the contract that turns a user query into a detected-intent response.
 */
using Briritor.Extensions.Core.ChatBot.Common.Models;

namespace Briritor.Extensions.Core.ChatBot.Common.Interfaces
{
    public interface INlpClient
    {
        DetectIntentResponse DetectIntent(string query);
    }
}
