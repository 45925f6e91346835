using System;
using System.Globalization;

namespace TelbeVo
{
    /// <summary>
    /// A horizontal bar between two panes stacked one above the other (AboveId, BelowId). Dragging
    /// it on the client moves the border between them; neither pane gets smaller than its minimum
    /// height. The docking of each pane says which of its edges the client moves.
    /// </summary>
    public class HorizontalSplitter : GenericControl
    {
        public HorizontalSplitter(IContentProvider anOwner)
            : base(anOwner, "div")
        {
            AddClass("h_splitter");
        }

        public int SplitterHeight { get; set; } = 4;

        public string AboveId { get; set; } = "";
        public string BelowId { get; set; } = "";

        public int AboveMinHeight { get; set; } = 0;
        public int BelowMinHeight { get; set; } = 0;

        public HSPanelDocking AboveDock { get; set; } = HSPanelDocking.Top;
        public HSPanelDocking BelowDock { get; set; } = HSPanelDocking.Fill;

        /// <summary>
        /// The client variable of the splitter, derived from its ID.
        /// </summary>
        public string JsVarName
        {
            get { return "_hspl_" + ID; }
        }

        public override void CreateContent(bool bInsertScript)
        {
            base.CreateContent(bInsertScript);
            Style["position"] = "absolute";
            Style["height"] = SplitterHeight.ToString(CultureInfo.InvariantCulture) + "px";
            Style["cursor"] = "row-resize";
            Attributes["role"] = "separator";
            Attributes["aria-orientation"] = "horizontal";
            Attributes["var_name"] = JsVarName;

            if (bInsertScript)
                AddEmbededScripts();
        }

        private void AddEmbededScripts()
        {
            string str = Environment.NewLine + JsVarName + " = new HorizontalSplitter(\"" + JsVarName + "\", \"" + ID + "\", \""
                         + AboveId + "\", \"" + BelowId + "\", "
                         + AboveMinHeight.ToString(CultureInfo.InvariantCulture) + ", "
                         + BelowMinHeight.ToString(CultureInfo.InvariantCulture) + ", \""
                         + AboveDock.ToString().ToLowerInvariant() + "\", \""
                         + BelowDock.ToString().ToLowerInvariant() + "\");" + Environment.NewLine;
            owner.AddContentObject("", null, str);
        }
    }
}
