/*
 * Defines extra instructions that a chat item can carry along with its answer. For command
 * responses, ChatBotClient hands the response's AuxInstructions list to the web response as the
 * same list object. The abstract base exposes only a Type discriminator. FAQBotInstruction is the
 * single concrete kind; it holds view, class and reference data plus button names, and every field
 * defaults to a non-null empty value.
 */
using System.Collections.Generic;
using QuanoLix;

namespace PrideRen.ChatBot
{
    public abstract class AuxiliaryInstruction
    {
        /// <summary>
        /// Each concrete instruction reports one of these values from Type, so consumers can switch
        /// on it instead of testing the runtime class.
        /// </summary>
        public enum InstructionType
        {   
            FAQBot
        }

        public AuxiliaryInstruction() { }

        public abstract InstructionType Type { get; }
    }

    public class FAQBotInstruction : AuxiliaryInstruction
    {
        private ChatItemBase.Commands initialIntent = ChatItemBase.Commands.Void;
        private string className = "";
        private string stereotypeName = "";
        private string viewName = "";
        private string viewType = "";
        private string presentationObjectName = "";
        private AlfaReference viewReference = AlfaReference.Empty;
        private AlfaReference baseReference = AlfaReference.Empty;
        private List<string> buttonNames = new List<string>();

        public FAQBotInstruction()
            : base() { }
        /// <summary>
        /// The arguments are re-ordered into the full constructor as view name, view type and then
        /// presentation object name; class, stereotype and both references stay empty.
        /// </summary>
        public FAQBotInstruction(string aViewName, string aPresObjName, string aViewType)
            : this("", "", aViewName, aViewType, aPresObjName, AlfaReference.Empty, AlfaReference.Empty) { }
        public FAQBotInstruction(AlfaReference aViewRef, AlfaReference aBaseRef)
            : this("", "", "", "", "", aViewRef, aBaseRef) { }

        /// <summary>
        /// This chains to the parameterless constructor, then overwrites every field except
        /// initialIntent and buttonNames; null arguments are stored as given.
        /// </summary>
        public FAQBotInstruction(string aClassName, string aStereotypeName, string aViewName, string aViewType, string aPresObjName, AlfaReference aViewRef, AlfaReference aBaseRef)
            : this()
        {
            className = aClassName;
            stereotypeName = aStereotypeName;
            viewName = aViewName;
            viewType = aViewType;
            presentationObjectName = aPresObjName;
            viewReference = aViewRef;
            baseReference = aBaseRef;
        }

        public override InstructionType Type => InstructionType.FAQBot;
        public string ClassName { get => className; set => className = value; }
        public string StereotypeName { get => stereotypeName; set => stereotypeName = value; }
        public string ViewName { get => viewName; set => viewName = value; }
        public string ViewType { get => viewType; set => viewType = value; }
        public string PresentationObjectName { get => presentationObjectName; set => presentationObjectName = value; }

        /// <summary>
        /// Get-only, so callers add names to the list in place and cannot replace it.
        /// </summary>
        public List<string> ButtonNames => buttonNames;
        public AlfaReference ViewReference { get => viewReference; set => viewReference = value; }
        public AlfaReference BaseReference { get => baseReference; set => baseReference = value; }
        public ChatItemBase.Commands InitialIntent { get => initialIntent; set => initialIntent = value; }
    }
}
