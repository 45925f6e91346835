/*
 * Collects the messages a control reports and keeps only those of the most severe kind seen so
 * far, with Error above Warning above Info. A more severe message clears the list before it is
 * added, a message of the same kind is appended, and a less severe one is ignored. ToEventMessages
 * turns each kept message into an event message with the current kind and an OK button.
 */
using System.Collections.Generic;
using System.Linq;

namespace PrideRen
{
    /// <summary>
    /// Message report by the control to the list of observers
    /// </summary>
    public class AlfaControlSubmitMessage
    {
        private readonly System.Collections.Generic.List<string> _messages = new System.Collections.Generic.List<string>();

        internal MessageType MessageType;
        
        public AlfaControlSubmitMessage()
        {
        }
        
        public void Clear()
        {
            this._messages.Clear();
            this.MessageType = MessageType.None;
        }
        
        /// <summary>
        /// Emptiness follows the message type alone; once any message is set, only Clear returns
        /// the type to None.
        /// </summary>
        public bool IsEmpty => this.MessageType == MessageType.None;
        
        public bool IsInfo => this.MessageType == MessageType.Info;
        
        public bool IsError => this.MessageType == MessageType.Error;
        
        public bool IsWarning => this.MessageType == MessageType.Warning;
        
        public void SetInfo(string aMsg)
        {
            // Example: SetInfo("a"), SetWarning("b"), SetInfo("c") leaves the single message "b"
            // with type Warning.
            if (this.MessageType != MessageType.None && this.MessageType != MessageType.Info)
                return;
            this._messages.Add(aMsg);
            this.MessageType = MessageType.Info;
        }
        
        public void SetWarning(string aMsg)
        {
            if (this.MessageType == MessageType.Error)
                return;
            if (this.MessageType != MessageType.Warning)
                this._messages.Clear();
            this._messages.Add(aMsg);
            this.MessageType = MessageType.Warning;
        }

        public void SetError(string aMsg)
        {
            if (this.MessageType != MessageType.Error)
                this._messages.Clear();
            this._messages.Add(aMsg);
            this.MessageType = MessageType.Error;
        }

        public EventMessageArray ToEventMessages()
        {
            EventMessageArray msgs = new EventMessageArray();
            foreach (EventMessage msg in this._messages.Select(m =>
                     {
                         return new EventMessage(m, this.MessageType, QuanoLix.MessageBoxButtons.OK, "");
                     }))
            {
                msgs.Add((object) msg);
            }
            return msgs;
        }
    }
}
