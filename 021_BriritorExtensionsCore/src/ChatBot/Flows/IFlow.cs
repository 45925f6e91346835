/*
 * Declares a flow as one step that runs and yields a chat response.
 */
using Briritor.Extensions.Core.ChatBot.Common.Models;

namespace Briritor.Extensions.Core.ChatBot.Flows
{
    public interface IFlow
    {
        ChatResponse Execute();
    }
}
