using System;

namespace Briritor.Extensions.Core.ChatBot.NLP.Dialogflow.Error
{
    /// <summary>
    /// The service answered that what the call names (an intent, an entity type, the agent) does
    /// not exist in the project: the local configuration no longer matches the remote agent.
    /// </summary>
    public class NotFoundException : Exception
    {
        public NotFoundException(string message) : base(message)
        {
        }
    }
}
