// Stand-in for DevExpress.Web.ASPxPopupControl (not served by NuGet): a hidden div holding the popup
// content, with its settings kept; the DevExpress popup script is not part of this build.
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web
{
    public class ASPxPopupControl : WebControl
    {
        public ASPxPopupControl() : base(HtmlTextWriterTag.Div)
        {
            ContentCollection = new PopupControlContentCollection(this);
        }

        /// <summary>
        /// These settings are only stored and change no output here, unlike DevExpress, which uses
        /// them to place and drive the window.
        /// </summary>
        public bool AllowDragging { get; set; }

        public string ClientInstanceName { get; set; }

        public bool Modal { get; set; }

        public string HeaderText { get; set; }

        public PopupHorizontalAlign PopupHorizontalAlign { get; set; }

        public PopupVerticalAlign PopupVerticalAlign { get; set; }

        public int PopupVerticalOffset { get; set; }

        public CloseAction CloseAction { get; set; }

        public bool ShowCloseButton { get; set; }

        public bool ShowViewportScrollbarWhenModal { get; set; }

        public PopupClientSideEvents ClientSideEvents { get; } = new PopupClientSideEvents();

        public new CssStyle HeaderStyle { get; } = new CssStyle();

        public PopupControlContentCollection ContentCollection { get; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            // The div stays hidden: no client object is made under ClientInstanceName, so nothing
            // shows it, unlike DevExpress, whose client Show call opens the popup.
            writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(HeaderText))
            {
                if (!string.IsNullOrEmpty(HeaderStyle.CssClass))
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, HeaderStyle.CssClass);
                }
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.WriteEncodedText(HeaderText);
                writer.RenderEndTag();
            }
            base.RenderContents(writer);
        }
    }

    public class PopupClientSideEvents
    {
        public string Closing { get; set; }

        public string Shown { get; set; }
    }

    public class PopupControlContentCollection
    {
        private readonly ASPxPopupControl _owner;
        private readonly List<PopupControlContentControl> _items = new List<PopupControlContentControl>();

        internal PopupControlContentCollection(ASPxPopupControl owner)
        {
            _owner = owner;
        }

        public void Add(PopupControlContentControl content)
        {
            _items.Add(content);
            _owner.Controls.Add(content);
        }
    }

    public class PopupControlContentControl : Control
    {
    }
}
