/*
 * Declares a chat bot contract that answers a request item with a reply item, exposes a faceted
 * search, and lists conversations from a start date.
 */
using System;
using System.Collections.Generic;

namespace PrideRen.ChatBot
{
  public interface IChatBot
  {
    FacetedSearch FacetedSearch { get; }
    IConversation GetCoversation();
    List<IConversation> GetHistory(DateTime startDate);
    ChatItemBase Request(ChatItemBase Request);
    ChatItemBase CreateChatItem(ChatItemBase.Owner anOwner);
    bool IsActive();
    void DataSecurytiInfoAccepted();
    void FacetedSearchSubmit();
  }
}
