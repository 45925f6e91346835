/*
 * Base for popup assistant windows. CreateContent looks up the skin for winType and builds a
 * header (move grip with icon and optional caption, plus a close button) and a body div. It hands
 * the body div to the subclass's CreateInnerView and, when asked, calls AddEmbededScripts.
 * GetEmbededScripts builds the client setup script: it uses the rectangle saved for the window key
 * if there is one, otherwise the scheme's default position, with a wizard override for
 * PopupViewWindow. Subclasses supply the key, id, JS variable name, position and caption.
 */
using System;
using QuanoLix;
using PrideRen;
using System.Globalization;
using AlfaCore; 
using System.Drawing;

namespace TelbeVo
{
    /// <summary>
    /// Base class for all popup help windows and assitants. Supports advanced skins.
    /// </summary>
    public abstract class AutomatedPopupWindow : GenericControl
    {
        /// <summary>
        /// The name of SetSize is sent to the client as setSizeCommand.
        /// </summary>
        public enum ClientCommand
        {
            DontShowAgain = 0,
            SetSize = 1,
            Close = 2
        }
        public static readonly string AUTOMATED_WIN_EVENT = "AUTOMATED_WIN_EVENT";
        public const string WinIdEventAttributeName = "winId";
        public const string ContentToShrinkToClassName = "aut_win_ctst";

        public const string SkinAttributeName = "skin_name";
 

        /// <summary>
        /// POID + type of window. Must be uniqe.
        /// </summary>
        protected abstract string GetWindowKey();

        protected abstract string GetId();

        public abstract string GetJsVarName();


       

    
        protected abstract void CreateInnerView(GenericControl aViewParent);

        protected abstract QuanoLix.AlfaGuiScheme.AutomatedHelpWindowPos GetWindowPos();
      
        protected abstract void AddEmbededScripts();

        protected abstract string GetCaptionText();
 
        protected string dontBtnText = "";

       
        /// <summary>
        /// Selects the skin in CreateContent; the constructor overwrites this default with its
        /// argument.
        /// </summary>
        protected QuanoLix.AlfaGuiScheme.AutomatedWinSkinType winType = AlfaGuiScheme.AutomatedWinSkinType.AutomatedHelpAssistant;

        
        public AutomatedPopupWindow(IContentProvider anOwner, QuanoLix.AlfaGuiScheme.AutomatedWinSkinType aWinType)
            : base(anOwner, "div")
        {
            winType = aWinType;
            AddClass("aut_popup_win_cont");
            dontBtnText = Tr.Translate("Click here to permanently close the Assistant.");
           
        }
        public override void CreateContent(bool bInsertScript)
        {
            
            AlfaGuiScheme.AutomatedHelpWindowSkin skin = owner.ModelSource.GuiScheme.GetWinSkin(winType);

           
            
            // The skin's window class is exposed through the skin_name attribute.
            Attributes[SkinAttributeName] = skin.WinClass.ToString();

            // The id and JS variable come from the subclass; the close button later calls Close()
            // on that variable.
            this.ID = GetId();
            string jsVarName = GetJsVarName();

            //generate main DIV and its childs
            //generate header
            GenericControl hdr = CreateControl("div");
            hdr.Attributes["hdr"] = "";
            // With the classic caption style, the skin's caption color becomes a 4px left border
            // (on the side chosen for the page direction) and the header is made transparent.
            if (owner.GuiScheme.WinCaptStyles.SecWin ==  AlfaGuiScheme.WindowsCaptionStyles.CaptionStyle.ClassicWindowCaption)
            {
                Style[PageDirectionSupport.BorderLeftStyleProperty(owner)]= "Solid 4px " + ColorTranslator.ToHtml(skin.CaptionBackColor) + " !important";
                hdr.Style["background-color"] = "transparent !important" ;
                hdr.Style["border-bottom"] = "none !important";
            }
            //generate move grip
            GenericControl moveGrip = hdr.CreateControl("div");
            moveGrip.Attributes["mvgrip"] = "";
            GenericControl img = moveGrip.CreateControl("img");
            img.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath(skin.ButtonPicture, AlfaIconType.Small);
            img.AddClass("alfa_fleft");

            //generate optional caption text with help html
            String captText =GetCaptionText();
            // The caption span is added only when the subclass returns non-empty text.
            if (!String.IsNullOrEmpty(captText))
            {
                GenericControl span = moveGrip.CreateControl("span");
                span.InnerText = captText;
                span.AddClass("alfa_fleft");
            }
            //generate close button
            GenericControl hideBtn = hdr.CreateControl("div");
            hideBtn.Attributes["hbtn"] = "";
            hideBtn.AddClass("alfa_fright");
            GenericControl img2 = hideBtn.CreateControl("img");
            img2.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath(skin.CaptCrossPicture, AlfaIconType.Small);
            hideBtn.Attributes["onclick"] = jsVarName + ".Close()";
            hideBtn.Tooltip = Tr.Translate("Click the button to close this Assistant.");
            hideBtn.AddClass("authlp_close");

            //Generate ifram div with POBase client help
            GenericControl iframe = CreateControl("div");
            // The body div, marked ifrp, is where the subclass renders its view.
            iframe.Attributes["ifrp"] = "";

            //Call view generation for inheritors
            CreateInnerView(iframe); 

            //Add embeded scripts
            if(bInsertScript)
            AddEmbededScripts();
            
        }
        /// <summary>
        /// Marks a div with the class the client looks for as content to shrink to.
        /// </summary>
        public static void SetContToShrinkToAttributes(GenericControl aDiv)
        {
            aDiv.AddClass(ContentToShrinkToClassName);
        }
         
        /// <summary>
        /// Returns script that sets the event name, the size command, the initial position and the
        /// window key on the client variable. The position type is abs (saved or wizard position in
        /// pixels), a corner code, or c for centered.
        /// </summary>
        protected string GetEmbededScripts()
        {
            string jsVarName = GetJsVarName();
            String winKey = GetWindowKey();
            Int32 x =0;
            Int32 y =0;
            Int32 w =0;
            Int32 h =0;
            String posType = "";
            String units = "px";
            //if prev pos saved
            if (owner.App.MainSlideIn.IsPopupWindowRectDefined(winKey))
            {
                posType = "abs";

                Rectangle  r = owner.App.MainSlideIn.GetPopupWindowRect(winKey);
                x = r.Left;
                y = r.Top;
                w = r.Width;
                h = r.Height;
            }
            else
            { //use def pos from GUI scheme

                AlfaGuiScheme.AutomatedHelpWindowPos pos = GetWindowPos();

                // "c" remains whenever WindowPos is not one of the four corners.
                posType = "c";
                switch (pos.WindowPos)
                {
                    case AlfaGuiScheme.AutomatedHelpWindowPos.Position.LowerLeft:
                        posType = "ll";
                        break;
                    case AlfaGuiScheme.AutomatedHelpWindowPos.Position.LowerRight:
                        posType = "lr";
                        break;
                    case AlfaGuiScheme.AutomatedHelpWindowPos.Position.UpperLeft:
                        posType = "ul";
                        break;
                    case AlfaGuiScheme.AutomatedHelpWindowPos.Position.UpperRight:
                        posType = "ur";
                        break;



                }

                w = pos.Width;
                h = pos.Height ;
                // Percent units become "pc" on the client, and anything else becomes "px".
                units = pos.Units == AlfaGuiScheme.AutomatedHelpWindowPos.MeasureUnits.Percent ? "pc" : "px";
                if (this is PopupViewWindow)
                {
                    PopupViewWindow wj = (PopupViewWindow)this;
                    int x1 = 0;
                    int y1 = 0;
                    // When the wizard reports a position, it becomes absolute in pixels. The
                    // _addtotop attribute is added to the vertical value, counting as 0 when it
                    // does not parse, and in RTL x shifts left by the configured width.
                    bool bwp = wj.GetWindowPosForWizard(out x1, out y1);
                    if(bwp)
                    {//Wizard floats near right part of help window
                        int bbvalTop = 0;
                        Int32.TryParse(Attributes["_addtotop"], out bbvalTop);
                        y = x1 + bbvalTop;
                        x = y1;
                        if (owner.IsRTL)
                            x -= pos.Width;
                        posType = "abs";
                        units = "px";
                    }
                }
            }
            string s = System.Environment.NewLine + jsVarName + ".eventName = \"" + PresentationEventType.AutomatedPopupWinCommand.ToString() + "\";" ;
            s = s + System.Environment.NewLine + jsVarName + ".setSizeCommand = \"" + ClientCommand.SetSize.ToString() + "\";";
            // For example, a lower-right default of 300x200 pixels gives
            // "SetInitPos('lr',0,0,300,200,'px');".
            s = s + System.Environment.NewLine + jsVarName + ".SetInitPos('" + posType + "'," + x.ToString(CultureInfo.InvariantCulture) + "," + y.ToString(CultureInfo.InvariantCulture) + "," + w.ToString(CultureInfo.InvariantCulture) + "," + h.ToString(CultureInfo.InvariantCulture) + ",'" + units + "');";

            //send wind id with event
            s = s + System.Environment.NewLine + jsVarName + ".winId = \"" + winKey + "\";";
            return s;
        }
    }
}
