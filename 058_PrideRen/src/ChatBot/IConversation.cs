using System.Collections.Generic;

namespace PrideRen.ChatBot
{
  /// <summary>
  /// One conversation of a chat bot: its chat items in order. Callers only count and index the
  /// items (ChatBotControl feed table); the extension's Conversation (a List of ChatItemBase) implements it.
  /// </summary>
  public interface IConversation : IReadOnlyList<ChatItemBase>
  {
  }
}
