/*
 * Collects the HTML blocks and client-script calls that one presentation manager produces, then
 * packs them into a LegacyHTMLRenderingModel. Controls register a block with AddHTMLBlock and
 * script calls with AddScript. GetModel renders each block's control to outer HTML only when it is
 * called, so controls must be fully built before then. A random base36 marker is created for each
 * provider. GenericControl wraps relative paths in it, and the marker is handed to the rendering
 * model along with the blocks and scripts.
 */
using System.Collections.Generic;
using MibeNor.Model.Common;
using MibeNor.Model;
using MibeNor.Model.Response;

namespace PrideRen.LegacyHTML
{
    public class ContentProvider
    {
        /// <summary>
        /// Kept in insertion order, and GetModel emits blocks in this same order.
        /// </summary>
        private List<HtmlBlock> blocks = new List<HtmlBlock>();
        private List<LegacyScriptModel> _es = new List<LegacyScriptModel>();
        private AlfaPresentationManager pm;

        /// <summary>
        /// Set once in the constructor, so every control sharing this provider wraps its paths with
        /// the same marker.
        /// </summary>
        internal string RelativePathMarker { get; }

        public ContentProvider(AlfaPresentationManager aPm)
        {
            pm = aPm;
            RelativePathMarker = QuanoLix.Cryptography.Base36Utility.CreateBase36Guid();
        }

        public ContentObject AddContentObject(string aSourceId, GenericControl aControl, string aScript)
        {
            var res = new ContentObject();

            return res;
        }

        public List<LegacyScriptModel> EmbeddedScripts
        {
            get { return _es; }
        }

        public bool IsMobileBrowser
        {
            get { return false; }
        }

        public AlfaPresentationApp App
        {
            get { return pm.App; }
        }

        public AlfaPresentationManager PresentationManager
        {
            get { return pm; }
        }

        #region HtmlBlock

        internal class HtmlBlock
        {
            internal HtmlBlock(string aSourceId, GenericControl control, LegacyHtmlInsertType insertType)
            {
                SourceId = aSourceId;
                Control = control;
                InsertType = insertType;
            }
            internal string SourceId { get; set; } = "";
            internal GenericControl Control { get; set; }
            internal LegacyHtmlInsertType InsertType { get; set; }
        }
        #endregion

        /// <summary>
        /// Duplicates are allowed, and the control is stored by reference, so later changes to it
        /// still show up in GetModel.
        /// </summary>
        public void AddHTMLBlock(string aSourceId, GenericControl control, LegacyHtmlInsertType insertType = LegacyHtmlInsertType.InnerHtml)
        {
            HtmlBlock el = new HtmlBlock(aSourceId, control, insertType);
            blocks.Add(el);
        }

        /// <summary>
        /// The call is appended to the list immediately, so script order follows the order in which
        /// controls call this method.
        /// </summary>
        public void AddScript(string aVarName, string aMethodName, bool bConstructor, Dictionary<string, object> paramaters)
        {
            LegacyScriptModel sc = LegacyScriptModel.Create(aVarName, aMethodName, bConstructor, paramaters);
            _es.Add(sc);
        }

        /// <summary>
        /// Renders every block on each call and clears neither list, so a second call yields the
        /// same blocks and scripts again.
        /// </summary>
        public LegacyHTMLRenderingModel GetModel()
        {
            LegacyHTMLRenderingModel res = new LegacyHTMLRenderingModel(RelativePathMarker);

            foreach (HtmlBlock block in blocks)
            {
                LegacyHTMLBlockModel m = new LegacyHTMLBlockModel();
                m.SourceId = block.SourceId;
                m.InsertType = block.InsertType;
                // Outer HTML includes the control's own tag and attributes, not just its children.
                m.Content = block.Control.GetOuterHtml();
                res.HtmlBlocks.Add(m);
            }

            // Scripts come after all blocks are converted, in the order AddScript received them.
            res.Scripts.AddRange(_es);

            return res;
        }
    }
}
