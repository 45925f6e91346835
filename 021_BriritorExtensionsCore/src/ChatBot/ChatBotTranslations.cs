/*
 * Collects the chat bot's user-facing texts for translation scanning. For each configured intent
 * it adds the caption, the description, every guideline and the message of every phrase validation
 * rule, all tagged with the same "XmlObject" and "AlfaChatBotManager" pair. With no intents it
 * returns an empty array.
 */
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Core.ChatBot.Configuration;

namespace Briritor.Extensions.Core.ChatBot
{
    public class ChatBotTranslations : AlfaCore.AlfaExecutable, IAlfaTranslationScanner
    {
        public TranslatableStringArray GetTranslatableStrings()
        {
            AlfaChatBotManager chatBotManager = new AlfaChatBotManager(this.Cntx);
            TranslatableStringArray translatableStrings = new TranslatableStringArray();
            // Intents come from a new manager built on each call, so the scan reflects the
            // configuration at call time.
            foreach (ConfigIntent intent in chatBotManager.Intents)
            {
                translatableStrings.Add(intent.Caption, "XmlObject", "AlfaChatBotManager");
                translatableStrings.Add(intent.Description, "XmlObject", "AlfaChatBotManager");
                foreach (string guideline in intent.Guidelines)
                    translatableStrings.Add(guideline, "XmlObject", "AlfaChatBotManager");
                foreach (ValidationRule phraseValidationRule in intent.PhraseValidationRules)
                    translatableStrings.Add(phraseValidationRule.Message, "XmlObject", "AlfaChatBotManager");
            }
            return translatableStrings;
        }
    }
}
