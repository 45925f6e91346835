namespace PrideRen.Html
{
    using System.IO;

    /// <summary>
    /// Common base of the server-side HTML controls (HtmlGenericControl, LiteralControl): an
    /// optional ID, the parent control, the child controls and the rendering to a TextWriter.
    /// </summary>
    public abstract partial class AlfaHtmlControlCommonBase
    {
        private string id;
        private AlfaHtmlControlCollection controls;

        public virtual string ID
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// The control whose Controls collection holds this one; null for a root control.
        /// </summary>
        public AlfaHtmlControlCommonBase Parent { get; internal set; }

        /// <summary>
        /// Invisible controls render nothing, children included.
        /// </summary>
        public bool Visible { get; set; } = true;

        /// <summary>
        /// Created on first access; adding a control to it sets the control's Parent.
        /// </summary>
        public AlfaHtmlControlCollection Controls
        {
            get
            {
                if (controls == null)
                    controls = new AlfaHtmlControlCollection(this);
                return controls;
            }
        }

        public bool HasControls()
        {
            return controls != null && controls.Count > 0;
        }

        /// <summary>
        /// Writes the control's markup (itself and its children) unless it is invisible.
        /// </summary>
        public void RenderHtml(TextWriter aWriter)
        {
            if (Visible)
                Render(aWriter);
        }

        /// <summary>
        /// The markup RenderHtml writes, as a string.
        /// </summary>
        public string GetOuterHtmlString()
        {
            using (StringWriter sw = new StringWriter())
            {
                RenderHtml(sw);
                return sw.ToString();
            }
        }

        protected abstract void Render(TextWriter aWriter);

        /// <summary>
        /// Writes the visible children in their order.
        /// </summary>
        protected virtual void RenderChildren(TextWriter aWriter)
        {
            if (controls == null)
                return;
            foreach (AlfaHtmlControlCommonBase child in controls)
                child.RenderHtml(aWriter);
        }

        public override string ToString()
        {
            return GetOuterHtmlString();
        }
    }
}
