/*
 * Declares the contract that inspects an incoming chat item and returns the detected intent.
 */
using Briritor.Extensions.Core.ChatBot.Common.Models;
using PrideRen.ChatBot;

namespace Briritor.Extensions.Core.ChatBot.IntentDetectors
{
    public interface IIntentDetector
    {
        DetectIntentResponse DetectIntent(ChatItemBase request);
    }
}
