/*
 * Pairs a caption with an intent for a chat choice and fixes its option type when the object is
 * built.
 */
using System;
using PrideRen.ChatBot;

namespace Briritor.Extensions.Core.ChatBot.Common.Models
{
    public class SelectionOption
    {
        public Intent Intent { get; set; }
        public string Caption { get; set; }
        public ChatItemBase.OptionType Type { get; set; }

        public SelectionOption(string caption, Intent intent)
        {
            Caption = caption;
            Intent = intent;
            // The eight intents listed in IsStandardOption map to OptionType.Option, and any other
            // intent becomes OptionType.Intent. Setting Intent later does not recompute Type.
            Type = IsStandardOption() ? ChatItemBase.OptionType.Option : ChatItemBase.OptionType.Intent;
        }

        /// <summary>
        /// Copies Type as stored instead of recomputing it from the intent.
        /// </summary>
        public SelectionOption(SelectionOption so)
        {
            this.Caption = so.Caption;
            this.Intent = so.Intent;
            this.Type = so.Type;
        }

        private bool IsStandardOption()
        {
            return Intent == Common.Intent.ClassOrStereotypeSelected
                   || Intent == Common.Intent.ContextClassOrStereotypeSelected
                   || Intent == Common.Intent.ObjectSelected
                   || Intent == Common.Intent.ReportSelected
                   || Intent == Common.Intent.AspectSelected
                   || Intent == Common.Intent.DiagramSelected
                   || Intent == Common.Intent.BusinessFunctionSelected
                   || Intent == Common.Intent.WorkflowSelected;
        }
    }
}
