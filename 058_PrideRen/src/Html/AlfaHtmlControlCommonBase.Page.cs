namespace PrideRen.Html
{
    using System;

    public abstract partial class AlfaHtmlControlCommonBase
    {
        /// <summary>
        /// The id the control has in the page's markup, which is its ID.
        /// </summary>
        public virtual string ClientID
        {
            get { return ID; }
        }

        /// <summary>
        /// The virtual directory that relative paths of the control are resolved against; empty
        /// where the control names none.
        /// </summary>
        public virtual string TemplateSourceDirectory
        {
            get { return ""; }
        }

        /// <summary>
        /// Builds the child controls; the page that owns the control calls it.
        /// </summary>
        protected virtual void CreateChildControls()
        {
        }

        /// <summary>
        /// Runs before the control is rendered; the page that owns the control calls it.
        /// </summary>
        protected virtual void OnPreRender(EventArgs e)
        {
        }
    }
}
