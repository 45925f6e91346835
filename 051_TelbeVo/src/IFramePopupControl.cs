using System;
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace TelbeVo
{
    /// <summary>
    /// Automated popup window whose content is a frame showing a URL (help assistant, external
    /// virtual agent). Inheritors give the id, key, position and caption of the window.
    /// </summary>
    public abstract class IFramePopupControl : AutomatedPopupWindow
    {
        protected string url = "";

        public IFramePopupControl(IContentProvider anOwner, string anUrl, QuanoLix.AlfaGuiScheme.AutomatedWinSkinType aWinType)
            : base(anOwner, aWinType)
        {
            url = anUrl ?? "";
        }

        /// <summary>
        /// The URL shown in the frame.
        /// </summary>
        public string Url
        {
            get { return url; }
        }

        /// <summary>
        /// Fills the content div with a frame that takes its whole size and loads the URL.
        /// </summary>
        protected override void CreateInnerView(GenericControl aViewParent)
        {
            GenericControl frame = aViewParent.CreateControl("iframe");
            frame.Attributes["src"] = url;
            frame.Attributes["frameborder"] = "0";
            frame.Style["width"] = "100%";
            frame.Style["height"] = "100%";
            frame.Style["border"] = "none";
        }

        /// <summary>
        /// Creates the client object under the window's variable name, as the other automated
        /// popups do, then adds the base position scripts.
        /// </summary>
        protected override void AddEmbededScripts()
        {
            string varName = GetJsVarName();
            string aScript = Environment.NewLine + varName + "= new IFramePopup(\"" + varName + "\",\"" + this.ID + "\");";
            aScript += GetEmbededScripts();
            // An empty key and a null control register script only, with no markup.
            owner.AddContentObject("", null, aScript);
        }
    }
}
