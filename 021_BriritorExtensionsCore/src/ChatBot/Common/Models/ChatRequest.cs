/*
 * ChatItem subtype whose constructor only passes the owner through.
 */
namespace Briritor.Extensions.Core.ChatBot.Common.Models
{
    public class ChatRequest 
        : ChatItem
    {
        public ChatRequest(Owner anOwner)
            : base(anOwner)
        {
        }
    }
}
