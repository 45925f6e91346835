/*
 * A mutable carrier that pairs a source id and an optional control or presentation event with
 * script, JSON and CSS text and display flags. Every constructor chains to the empty one, so the
 * field defaults are in place before any argument is stored. The defaults are empty strings,
 * Chunks at 1, HideShield and EnsureFocus true, and DisposeRoot false. The class holds values and
 * computes nothing from them.
 */
using MibeNor.Model.Common;
using Microsoft.Extensions.FileProviders;

namespace PrideRen.LegacyHTML
{
    public class ContentObject
    {
        /// <summary>
        /// Does nothing itself, but the field initializers below still run, so an object built this
        /// way starts with the documented defaults.
        /// </summary>
        public ContentObject()
        {
        }
        public ContentObject(GenericControl aControl) : this()
        {
            htmlControl = aControl;
        }

        public ContentObject(string aSourceId) : this()
        {
            sourceid = aSourceId;
        }

        public ContentObject(string aSourceId, GenericControl aControl) : this()
        {
            sourceid = aSourceId;
            htmlControl = aControl;
        }

        /// <summary>
        /// Only the event is set here; the control stays null and SourceId stays empty.
        /// </summary>
        public ContentObject(PresentationEvent anEvent) : this()
        {
            presEvent = anEvent;
        }

        public int Chunks
        {
            get { return chunks; }
            set { chunks = value; }
        }

        public string SenderId
        {
            get { return senderId; }
            set { senderId = value; }
        }

        public LegacyHtmlInsertType HtmlInsertType
        {
            get { return htmlInsertType; }
            set { htmlInsertType = value; }
        }

        public PresentationEvent Event
        {
            get { return presEvent; }
            set { presEvent = value; }
        }

        public string SourceId
        {
            get { return sourceid; }
            set { sourceid = value; }
        }

        /// <summary>
        /// Reads and writes the same htmlControl field that the control-taking constructors fill.
        /// </summary>
        public GenericControl HmlControl
        {
            get { return htmlControl; }
            set { htmlControl = value; }
        }

        public string Script
        {
            get { return script; }
            set { script = value; }
        }

        public string Json
        {
            get { return json; }
            set { json = value; }
        }

        public string Css
        {
            get { return css; }
            set { css = value; }
        }

        public bool HideShield
        {
            get { return bHideShield; }
            set { bHideShield = value; }
        }
        public bool EnsureFocus
        {
            get { return bEnsureFocus; }
            set { bEnsureFocus = value; }
        }
        protected GenericControl htmlControl;
        protected PresentationEvent presEvent;
        protected string sourceid = "";
        protected string script = "";
        protected string json = "";
        protected string css = "";
        /// <summary>
        /// HideShield and EnsureFocus default to true, so a caller must clear them explicitly to
        /// turn them off.
        /// </summary>
        protected bool bHideShield = true;
        protected bool bEnsureFocus = true;

        protected LegacyHtmlInsertType htmlInsertType;
        protected string senderId = "";
        /// <summary>
        /// Starts at 1 rather than 0; nothing here checks the value, so zero or negative counts are
        /// stored as given.
        /// </summary>
        protected int chunks = 1;

        /// <summary>
        /// An auto-property kept apart from HtmlInsertType; setting one does not change the other.
        /// </summary>
        public LegacyHtmlInsertType HtmlSourceType { get; set; }
        public bool DisposeFusionCharts { get; set; }

        private bool bDisposeRoot;
        public bool DisposeRoot
        {
            get { return bDisposeRoot; }
            set { bDisposeRoot = value; }
        }
    }
}
