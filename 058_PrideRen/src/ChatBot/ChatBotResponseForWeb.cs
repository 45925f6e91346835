/*
 * Holds the web-facing form of a bot reply, built by ChatBotClient.ExecuteCommand. Typed values
 * live in private fields, not in the dictionary, while ad-hoc values such as the StartWorkflow
 * "WorkflowObject" flag are stored as inherited dictionary entries.
 */
using System.Collections.Generic;
using QuanoLix;

namespace PrideRen.ChatBot
{
    public class ChatBotResponseForWeb : Dictionary<string,object> // chat item converted to a web-friendly dictionary 
    {
        private ChatItemBase.Commands command;
        /// <summary>
        /// Stays null until assigned; ChatBotClient assigns it only for recognised command
        /// responses.
        /// </summary>
        protected List<AuxiliaryInstruction> auxInstructions;
        private AlfaReference reference = AlfaReference.Empty;
        private AlfaReference baseReference = AlfaReference.Empty;
        private string className = "";
        private string stereotypeName = "";
        private string viewName = "";

        /// <summary>
        /// A null or empty aRef leaves Reference as AlfaReference.Empty, so Reference is never
        /// null; command and reference cannot change after construction.
        /// </summary>
        public ChatBotResponseForWeb(ChatItemBase.Commands aCommand, AlfaReference aRef = null)
        {
            command = aCommand;
            if (!AlfaReference.IsNullOrEmpty(aRef)) reference = aRef;
        }

        public ChatItemBase.Commands Command { get => command; }
        public AlfaReference Reference { get => reference; }
        public AlfaReference BaseReference { get => baseReference; set => baseReference = value; }
        public string ClassName { get => className; set => className = value; }
        public string StereotypeName { get => stereotypeName; set => stereotypeName = value; }
        public string ViewName { get => viewName; set => viewName = value; }
        public List<AuxiliaryInstruction> AuxInstructions { get => auxInstructions; set => auxInstructions = value; }
    }
}
