/*
 * Configures a response bot popup captioned "My Last Event Feedback" that shows today's events. It
 * uses a fixed window key, a fixed client variable name, and the help-bot window position from the
 * GUI scheme. Its embedded script creates a client VisibleResponseBot and appends the base's
 * scripts.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
    public class MyLastEventFeedbackBotControl : VisibleResponseBotControl
    {
        public const string WindowKey = "key_mlvr_bot_win";
        public static string JsVarName { get { return "js_mlvr_bot_popup"; } }

        public MyLastEventFeedbackBotControl(IContentProvider anOwner)
            : base(anOwner, AlfaGuiScheme.AutomatedWinSkinType.Default)
        {
            // Turns on the base's bShowTodaysEvents flag for every instance.
            bShowTodaysEvents = true;
        }

        protected override AlfaGuiScheme.AutomatedHelpWindowPos GetWindowPos()
        {
            AlfaGuiScheme aScheme = owner.App.ModelSource.GuiScheme;
            // The position is read from the scheme's HelpBot slot.
            AlfaGuiScheme.AutomatedHelpWindowPos aPos = aScheme.GetAutWinPos(AutomatedHelpOwner.HelpBot);
   
            return aPos;
        }

        protected override string GetCaptionText()
        {
            return "My Last Event Feedback";
        }

        public override string GetJsVarName()
        {
            return JsVarName;
        }

        protected override string GetWindowKey()
        {
            return WindowKey;
        }

        protected override void AddEmbededScripts()
        {
            string varName = GetJsVarName();
            // JsVarName is a constant, so every instance assigns to the same client variable.
            string emb = Environment.NewLine + varName + "= new VisibleResponseBot(\"" + varName + "\",\"" + ID + "\");";
            emb += GetEmbededScripts();
            owner.AddContentObject("", null, emb);
        }
    }
}
