/*
 * Renders a modal wait dialog with an animated icon beside a message, and emits the scripts that
 * create, keep polling and close its browser-side WaitCompletionForm object. The constructor
 * derives the element ID and script variable from the sender ID, so the static helpers can reach
 * the same object when given that name. AddEmbededScripts passes the initial wait in milliseconds.
 * AddContinueWaitScript restarts the poll timer with a new interval, and AddEndWaitScript closes
 * the dialog.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Net;

using QuanoLix;
using AlfaCore;
using PrideRen.Html;

namespace TelbeVo
{
    public class WaitCompletionForm : ModalDialogForm
    {
        /// <summary>
        /// Used both as the ID suffix and as a CSS class on each instance. Sender "save" gives the
        /// ID and script variable "save_waitCompletionForm".
        /// </summary>
        private const string MarkerClass = "_waitCompletionForm";

        private readonly string _message = null;
        private readonly string _senderId = null;
        private readonly TimeSpan _initialWaitTime = TimeSpan.Zero;

        public WaitCompletionForm(IContentProvider anOwner, string aWaitMessage, string aSenderId, TimeSpan anInitialWaitTime)
            : base(anOwner)
        {
            ID = aSenderId + MarkerClass;

            AddClass(MarkerClass);

            this.varName = ID;

            // The dialog has a high stacking value and no header or close cross; the script from
            // AddEndWaitScript closes it.
            Style["z-index"] = 22500.ToString();
            bDialogHeader = false;
            bCloseCross = false;

            _message = aWaitMessage;
            _senderId = aSenderId;
            _initialWaitTime = anInitialWaitTime;
        }


        public override void CreateContent(bool bInsertScript)
        {
            base.CreateContent(bInsertScript);
            // Set after the base content is built, so the dialog element carries the sender ID.
            Attributes["sender"] = _senderId;
        }

        public override void CreateDlgViewControls(GenericControl aViewDiv)
        {
            // Leaves 30px at the top and bottom of the view area; the absolutely placed message
            // div fills the rest.
            aViewDiv.Style["top"] = aViewDiv.Style["bottom"] = "30px";

            var msgDiv = aViewDiv.CreateControl("div");
            msgDiv.ClassName = "msg_content";
            msgDiv.ID = "msgContent";
            var divWndStyles = msgDiv.Style;
            divWndStyles["min-height"] = "50px";
            divWndStyles["position"] = "absolute";
            divWndStyles["top"] = divWndStyles["bottom"] = divWndStyles["right"] = divWndStyles["left"] = "0px";

            var tbl = msgDiv.CreateControl("table");
            {
                var tableStyles = tbl.Style;
                tableStyles["width"] = "100%";
                tableStyles["height"] = "100%";
                tableStyles["display"] = "inline-table";
            }

            // The two columns split 10/90 between the wait icon and the message text.
            var tblCol = tbl.CreateControl("col");
            tblCol.Attributes["width"] = "10%";
            tblCol = tbl.CreateControl("col");
            tblCol.Attributes["width"] = "90%";

            var tblRow = tbl.CreateControl("tr");

            var tblColumn = tblRow.CreateControl("td");
            tblColumn.Style["padding-left"] = "10px";
            tblColumn.Style["vertical-align"] = "middle";

            var waitPng = tblColumn.CreateControl("img");
            waitPng.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("wait.gif");
            waitPng.Style["width"] = "26px";
            waitPng.Style["height"] = "26px";
            waitPng.Style["display"] = "inline-block";


            tblColumn = tblRow.CreateControl("td");
            tblColumn.Style["vertical-align"] = "middle";
            tblColumn.Style["text-align"] = "center";
            var span = tblColumn.CreateControl("span");
            span.ClassName = "msg_text";
            span.ID = ID + "_msgspan";
            // The message is HTML-encoded before newlines become break tags, so its markup
            // characters show literally while line breaks still render.
            var text = WebUtility.HtmlEncode(_message);
            text = Utils.ReplaceNewLinesWithHtmlBreaks(text);
            span.InnerHtml = text;
        }

        protected override bool HasFooter()  => false;
        
        public override void CreateFooterControls(GenericControl aFooter)
        {
        }

        protected override void AddEmbededScripts()
        {
            // The wait is cut to whole milliseconds and formatted with the invariant culture, so
            // the script gets a plain integer. A 1.5 second wait gives 1500.
            long initialWaitTime = (long)_initialWaitTime.TotalMilliseconds;

            var str = varName + " = new WaitCompletionForm(\"" + varName + "\", \"" + ID + "\"," + initialWaitTime.ToString(CultureInfo.InvariantCulture) + ");" + Environment.NewLine;

            owner.AddContentObject(string.Empty, null, str);
        }

        protected override Size GetFrameSize()
        {
            return new Size(270, 100);
        }

        public static void AddContinueWaitScript(IContentProvider anOwner, string aVarName, TimeSpan aWaitTime)
        {
            long ticks = (long)aWaitTime.TotalMilliseconds;

            // Converted the same way as the initial wait, so a 2 second wait emits
            // aVarName.StartPollTimer(2000);
            var str = aVarName + ".StartPollTimer(" + ticks.ToString(CultureInfo.InvariantCulture) + ");" + Environment.NewLine;
            anOwner.AddContentObject(string.Empty, null, str);
        }

        public static void AddEndWaitScript(IContentProvider anOwner, string aVarName)
        {
            // aVarName must be the dialog's variable, which is the sender ID plus the marker
            // suffix.
            var str = aVarName + ".Close();" + Environment.NewLine;
            anOwner.AddContentObject(string.Empty, null, str);
        }
    }
}
