/*
 * Builds client script for speech-to-text. GetInitScript sets SpeechToText prototype values (icon,
 * translated prompts and feedback-bar colors) only when the chatbot can use speech to text, and
 * otherwise returns an empty string. GetOnloadInitScript returns script that sets the
 * audio_enabled attribute on the request object when the client reports audio as enabled.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Text;
using System.Drawing;



namespace TelbeVo
{
    public class AudioSupport
    {
        /// <summary>
        /// Holds the same name as the literal attribute set by the onload script.
        /// </summary>
        public const string AudioEnabledAttributeName = "audio_enabled";


        public static string GetInitScript(IContentProvider anOwner)
        {
            StringBuilder sb = new StringBuilder();
            // Without speech-to-text support, the StringBuilder stays empty and an empty string is
            // returned.
            if(anOwner.App.ChatBot.CanUseSpeech2Text)
            {
                sb.AppendLine(Environment.NewLine);
                sb.AppendLine("SpeechToText.prototype.MikeImage = \"" + AlfaRunTimeEnv.GetGalleryIconFullPath("mike", AlfaIconType.Large) + "\";");
                sb.AppendLine("SpeechToText.prototype.RecShieldPrompt = \"" + Tr.Translate("To stop audio recording press any key.") + "\";");
                sb.AppendLine("SpeechToText.prototype.ConvShieldPrompt = \"" + Tr.Translate("Please wait. Converting audio to text.") + "\";");
                sb.AppendLine("SpeechToText.prototype.MikeError = \"" + Tr.Translate("Failed to get access to microphone.") + "\";");
                sb.AppendLine("SpeechToText.prototype.ConvAccessError = \"" + Tr.Translate("An error has occurred in the communication with the voice transcription endpoint. Please contact your system administrator or solution designer. The error code is:") + "\";");
                sb.AppendLine("SpeechToText.prototype.ConvText = \"" + Tr.Translate("Converting to text...") + "\";");
                // ColorTranslator.ToHtml gives an HTML color string, such as a "#RRGGBB" value or
                // a known color name.
                sb.AppendLine("SpeechToText.prototype.ShieldBackColor = \"" + ColorTranslator.ToHtml(anOwner.GuiScheme.VoiceRecorderFeedbackBarOptions.BackColor) + "\";");
                sb.AppendLine("SpeechToText.prototype.ShieldForeColor = \"" + ColorTranslator.ToHtml(anOwner.GuiScheme.VoiceRecorderFeedbackBarOptions.ForeColor) + "\";");
                sb.AppendLine(Environment.NewLine);
            }
            return sb.ToString(); 
        }

        public static string GetOnloadInitScript()
        {
            string s = "";
            StringBuilder sb = new StringBuilder();
            // The attribute is set only if the client-side AudioEnabled check returns true;
            // otherwise the request carries no audio_enabled attribute.
            sb.AppendLine("if (SpeechToText.prototype.AudioEnabled())");
            sb.AppendLine("   window.ajaxObject.requestObject.setAttribute('audio_enabled', 'true');");
            
            s = sb.ToString();
            return s;
        }

       
    }
}
