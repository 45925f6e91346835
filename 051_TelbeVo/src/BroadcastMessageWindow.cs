/*
 * Shows a broadcast message in an automated popup window. The overrides give the popup a fixed
 * element id, window key and client variable name, a translated caption, and a position looked up
 * from the GUI scheme. CreateInnerView lays out the message text, a note on further unread
 * messages and a button with the text Do not show this message again. AddEmbededScripts emits the
 * client script that creates the popup object bound to the message reference.
 */
using System;
using PrideRen;
using PrideRen.Html;
using QuanoLix;
using AlfaCore;

namespace TelbeVo
{
    public class BroadcastMessageWindow : AutomatedPopupWindow
    {
        private BroadcastMsg message = null;

        public BroadcastMessageWindow(IContentProvider anOwner, BroadcastMsg aMsg) : base(anOwner, AlfaGuiScheme.AutomatedWinSkinType.BroadcastMessage)
        {
            this.message = aMsg;

            // The id comes from the override, so every instance uses the same fixed element id.
            ID = GetId();
        }

        protected override string GetId()
        {
            return "broadcast_msg_id";
        }

        public static string JsVarName
        {
            get { return "broadcast_msg"; }
        }

        protected override string GetWindowKey()
        {
            return "brodcast_message_winkey";
        }

        public override string GetJsVarName()
        {
            return BroadcastMessageWindow.JsVarName;
        }

        protected override string GetCaptionText()
        {
            return Tr.Translate("Broadcasted Message");
        }

        protected override AlfaGuiScheme.AutomatedHelpWindowPos GetWindowPos()
        {
            AlfaGuiScheme gui = owner.ModelSource.GuiScheme;
            // The position is the one the GUI scheme stores for broadcast messages.
            AlfaGuiScheme.AutomatedHelpWindowPos rv = gui.GetAutWinPos(AutomatedHelpOwner.BroadcastMessage);
            return rv;
        }

        /**
         * Add command string to be executed by the client to display the JS popup.
         */
        protected override void AddEmbededScripts()
        {
            string s = GetJsVarName();

            // The client object is created first and the base class scripts are appended after it,
            // so both are queued as one script.
            string sWin = Environment.NewLine + s + "= new BroadcastMessage(\"" +
                BroadcastMessageWindow.JsVarName +
                "\",\"" + this.ID + "\", \"" +
                message.Reference + "\");";

            sWin+= this.GetEmbededScripts();
            owner.AddContentObject("", null, sWin);
        }

        /** Arrange message contents in a block. */
        protected override void CreateInnerView(GenericControl aViewParent)
        {
            GenericControl inner = aViewParent.CreateControl("div");
            inner.AddClass("brdcst_container");

            GenericControl txt = inner.CreateControl("div");
            // The txt, info and btn attributes have no value and only mark the three blocks of the
            // container.
            txt.Attributes["txt"] = "";

            // Both branches strip characters that are invalid in XML; HTML messages are inserted
            // as markup and all others as plain text.
            if (message.IsHtml)
            {
                txt.InnerHtml = message.Message.CleanInvalidXmlChars();
            }
            else
            {
                txt.InnerText = message.Message.CleanInvalidXmlChars();
            }

            // Count includes the message shown, so a count of 3 reports 2 unread messages.
            if (message.Count > 1)
            {
                GenericControl inf = inner.CreateControl("div");
                inf.Attributes["info"] = "";
                inf.InnerText = String.Format(Tr.Translate("{0} unread messages.")
                    , message.Count - 1);
            }

            GenericControl btn = inner.CreateControl("div");
            btn.Attributes["btn"] = "";
            WebButton winButton = new WebButton(owner);
            // The button id is derived from the message id.
            winButton.ID = message.Id + "_btn";
            btn.Controls.Add(winButton);
            winButton.CreateContent(true);
            winButton.InnerText = String.Format(Tr.Translate("Do not show this message again")
                    );
        }
    }
}
