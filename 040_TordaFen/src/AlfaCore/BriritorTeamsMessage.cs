using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// One post or reply of a Teams channel as shown in the collaboration pane: who wrote it and
    /// when, its content, its replies and reactions, and its read state for the current user.
    /// </summary>
    public class BriritorTeamsMessage
    {
        /// <summary>Teams message ID.</summary>
        public string Id { get; set; } = "";

        /// <summary>ID of the top-level message this one replies to; empty for a top-level message.</summary>
        public string ReplyToId { get; set; } = "";

        public DateTime CreationDate { get; set; } = DateTime.MinValue;

        /// <summary>The product user who wrote the message, when known.</summary>
        public AlfaReference UserRef { get; set; }

        /// <summary>Name of the author as Teams shows it.</summary>
        public string UserDisplayName { get; set; } = "";

        public string Subject { get; set; } = "";

        public string ContentText { get; set; } = "";

        /// <summary>True when ContentText holds HTML rather than plain text.</summary>
        public bool IsHtml { get; set; } = false;

        /// <summary>True once the content was parsed (or needs no parsing) and can be shown.</summary>
        public bool bHtmlParseOK = false;

        /// <summary>True while the current user has not read the message.</summary>
        public bool Unread { get; set; } = false;

        /// <summary>IDs of the replies the current user has not read.</summary>
        public List<string> UnreadReplies { get; set; } = new List<string>();

        /// <summary>The loaded replies, oldest first; null until replies are loaded.</summary>
        public List<BriritorTeamsMessage> Replies { get; set; }

        /// <summary>True once the replies were requested from Teams, even when there are none.</summary>
        public bool RepliesRead { get; set; } = false;

        /// <summary>Reaction type (e.g. "like") to the number of users who reacted that way.</summary>
        public Hashtable Reactions { get; set; } = new Hashtable();
    }
}
