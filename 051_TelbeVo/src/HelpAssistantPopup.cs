/*
 * Shows a help entry's URL in an iframe popup. The entry supplies the window key and, through its
 * owner, the window position from the GUI scheme. The script variable name is a static value, so
 * other code can refer to it without an instance.
 */
using ObdaLix;
using PrideRen;
using QuanoLix;
using PrideRen.Html;
using AlfaCore;
using static AlfaCore.AutomatedHelp;

namespace TelbeVo
{
    public class HelpAssistantPopup : IFramePopupControl
    {
        public static string JsVarName
        {
            get
            {
                return "js_torlafen_helpass_popup";
            }
        }

        /// <summary>
        /// Set in the constructor and read by GetWindowKey and GetWindowPos. The base constructor
        /// reads aHelpEntry.Url first, so a null entry fails before this field is assigned.
        /// </summary>
        HelpEntry helpEntry                     = null;


        public HelpAssistantPopup(IContentProvider anOwner, HelpEntry aHelpEntry)
            : base(anOwner, aHelpEntry.Url, AlfaGuiScheme.AutomatedWinSkinType.Default)
        {
            helpEntry = aHelpEntry;
        }

        protected override string GetId()
        {
            return "_torlafen_helpass_popup";
        }

        public override string GetJsVarName()
        {
            return JsVarName;

        }

        protected override string GetWindowKey()
        {
            return helpEntry.Key;
        }

        protected override AlfaGuiScheme.AutomatedHelpWindowPos GetWindowPos()
        {
            QuanoLix.AlfaGuiScheme lanGuiScheme = owner.App.ModelSource.GuiScheme;
            AlfaGuiScheme.AutomatedHelpWindowPos lanWinPos = lanGuiScheme.GetAutWinPos(helpEntry.Owner);
            return lanWinPos;
        }

        /// <summary>
        ///  Must return window caption
        /// </summary>
        /// <returns></returns>
        protected override string GetCaptionText()
        {
            return Tr.Translate("Automated Help Assistant");
        }
    }
}
