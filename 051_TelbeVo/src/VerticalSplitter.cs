using System;
using System.Globalization;

namespace TelbeVo
{
    /// <summary>
    /// A vertical bar between two panes side by side (LeftId, RightId). Dragging it on the client
    /// moves the border between them; neither pane gets narrower than its minimum width. The
    /// docking of each pane says which of its edges the client moves; ResizeCallBack, when set,
    /// is the client function called after a resize.
    /// </summary>
    public class VerticalSplitter : GenericControl
    {
        public VerticalSplitter(IContentProvider anOwner)
            : base(anOwner, "div")
        {
            AddClass("v_splitter");
        }

        public int SplitterWidth { get; set; } = 4;

        public string LeftId { get; set; } = "";
        public string RightId { get; set; } = "";

        public int LeftMinWidth { get; set; } = 0;
        public int RightMinWidth { get; set; } = 0;

        public VSPanelDocking LeftDock { get; set; } = VSPanelDocking.Left;
        public VSPanelDocking RightDock { get; set; } = VSPanelDocking.Fill;

        public string ResizeCallBack { get; set; } = "";

        /// <summary>
        /// The client variable of the splitter, derived from its ID.
        /// </summary>
        public string JsVarName
        {
            get { return "_vspl_" + ID; }
        }

        public override void CreateContent(bool bInsertScript)
        {
            base.CreateContent(bInsertScript);
            Style["position"] = "absolute";
            Style["width"] = SplitterWidth.ToString(CultureInfo.InvariantCulture) + "px";
            Style["cursor"] = "col-resize";
            Attributes["role"] = "separator";
            Attributes["aria-orientation"] = "vertical";
            Attributes["var_name"] = JsVarName;

            if (bInsertScript)
                AddEmbededScripts();
        }

        private void AddEmbededScripts()
        {
            string str = Environment.NewLine + JsVarName + " = new VerticalSplitter(\"" + JsVarName + "\", \"" + ID + "\", \""
                         + LeftId + "\", \"" + RightId + "\", "
                         + LeftMinWidth.ToString(CultureInfo.InvariantCulture) + ", "
                         + RightMinWidth.ToString(CultureInfo.InvariantCulture) + ", \""
                         + LeftDock.ToString().ToLowerInvariant() + "\", \""
                         + RightDock.ToString().ToLowerInvariant() + "\");" + Environment.NewLine;
            if (!string.IsNullOrEmpty(ResizeCallBack))
                str += JsVarName + ".ResizeCallBack = \"" + ResizeCallBack + "\";" + Environment.NewLine;
            owner.AddContentObject("", null, str);
        }
    }
}
