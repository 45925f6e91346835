using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    /// <summary>
    /// Model for displaing content inher Dialog (dialog content element) 
    /// </summary>
    public class DialogMessageElementModel
    {
        /// <summary>
        /// Info is 0, so a default enum value reads as Info. The nullable property below starts
        /// null instead.
        /// </summary>
        public enum MessageTypes
        {
            Info = 0,
            Question,
            Warning,
            Stop,
            Error
        }

        public MessageTypes? MessageType { get; set; }

        public IList<DialogMessageElementPart> Parts { get; set; }
    }
}
