/*
 * Builds HTML elements for a rendered page on top of HtmlGenericControl, with helpers for
 * attributes, CSS classes, direction-aware box offsets, child creation and rendering the element
 * or its children to a string. Each control keeps an owning content provider, which decides
 * whether alt text and placeholders are used and supplies the right-to-left flag and the GUI
 * scheme. The Styling region turns a control's style definition into inline CSS. GetStyleToApply
 * returns either the control's own style or a new style overlaid with the scheme's common
 * container skin. SetFullControlStyle then calls the border, color, shadow, alignment and padding
 * setters in turn; all of these except alignment ask GetStyleToApply again. Nested classes resolve
 * gallery icon paths and mark elements for a client-side in-place editing handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Globalization;
using QuanoLix;
using PrideRen;
using PrideRen.Html;
using ObdaLix;
using AlfaCore;
using ZendeLin;

namespace TelbeVo
{
    public partial class GenericControl : HtmlGenericControl
    {
        public const string FocusMarkerClass = "fcs";

        public const string FocusableClass = "focusable";

        /// <summary>
        /// Null until set by the owner constructor or SetOwner. SetBoxShadowFromControl and
        /// SetPaddingFromControl read owner.IsRTL, and the skin branch of GetStyleToApply reads its
        /// GuiScheme, so those calls need an owner first.
        /// </summary>
        protected IContentProvider owner = null;
        /// <summary>
        /// Stored only. CreateContent writes it as the starttabindex attribute, not as tabindex.
        /// </summary>
        protected int tabIndex = 0;
        /// <summary>
        /// Kept even while the placeholder attribute is removed, so enabling the control can write
        /// it back.
        /// </summary>
        protected string placeholder = "";

        public GenericControl(string aTagName) : base(aTagName) { }

        public GenericControl(IContentProvider anOwner, string aTagName) : this(aTagName)
        {
            owner = anOwner;
            // The placeholder text is fetched only when an owner exists and does not use ARIA. It
            // is only stored here; no attribute is written yet.
            if ( anOwner != null && !anOwner.UseAria)
                placeholder = anOwner.GetTextPlaceholder(this,null);
            // The tag comparison ignores case, so "IMG" also gets an empty alt. AddAltAttribute
            // writes it only when the owner is null or uses ARIA.
            if ( aTagName.ToLowerInvariant() == "img" )
                AddAltAttribute(this, "", anOwner);
        }

        public virtual void SetName( string aStr )
        {
            Name = aStr;
        }

        public bool IsDisplayNone
        {
            get
            {
                // True only when display is set and equals "none" in any case. For example "NONE"
                // gives true, while an unset value or "block" gives false.
                return !(string.IsNullOrEmpty(Style["display"]) || Style["display"].ToLowerInvariant() != "none");
            }
        }

        public IContentProvider Owner
        {
            get
            {
                return owner;
            }
        }

        public string Placeholder
        {
            get
            {
                return placeholder;
            }
            set
            {
                placeholder = value;
            }
        }

        public bool Disabled
        {
            get
            {
                return base.Disabled;
            }
            set
            {
                // Disabling removes the placeholder attribute. This call runs before base.Disabled
                // changes, so the Disabled check inside SetPlaceholderAttribute sees the previous
                // state.
                if (value)
                    SetPlaceholderAttribute("");
                else
                    SetPlaceholderAttribute(placeholder);
                base.Disabled = value;
            }
        }


        /// <summary>
        /// An empty or null value always removes the attribute. A non-empty value is written only
        /// while the control is not disabled.
        /// </summary>
        public virtual void SetPlaceholderAttribute(string aStr)
        {
            if (string.IsNullOrEmpty(aStr))
                Attributes.Remove("placeholder");
            else if (!Disabled)
                Attributes["placeholder"] = aStr;
        }

        public void SetOwner(IContentProvider anOwner)
        {
            owner = anOwner;
        }

        public virtual int TabIndex
        {
            get { return tabIndex; }
            set { tabIndex = value; }
        }
        
        /// <summary>
        /// dir=auto was to handle text that is not using the the page direction
        /// for example: hebrew text on an english system
        /// </summary>
        public override string InnerText
        {
            get
            {
                return base.InnerText;
            }
            set
            {
                Attributes["dir"] = "auto";
                base.InnerText = value;
            }
        }

        public void SetAriaDescribedBy(string anId)
        {
            Attributes["aria-describedby"] = anId;
        }


        /// <summary>
        /// The left/right setters swap the physical side when bRtl is true. For example,
        /// SetLeftPadding("4px", true) writes padding-right: 4px.
        /// </summary>
        public void SetLeftPadding(string val, bool bRtl)
        {
            Style["padding-" + (bRtl ? "right" : "left")] = val;
        }

        public void SetRightPadding(string val, bool bRtl)
        {
            Style["padding-" + (bRtl ? "left" : "right")] = val;
        }

        public void SetLeftMargin(string val, bool bRtl)
        {
            Style["margin-" + (bRtl ? "right" : "left")] = val;
        }

        public void SetRightMargin(string val, bool bRtl)
        {
            Style["margin-" + (bRtl ? "left" : "right")] = val;
        }

        /// <summary>
        /// Same swap for the left/right position offsets, so "left" means the reading-start side.
        /// </summary>
        public void SetLeftPos(string val, bool bRtl)
        {
            Style[bRtl ? "right" : "left"] = val;
        }

        public void SetRightPos(string val, bool bRtl)
        {
            Style[bRtl ? "left" : "right"] = val;
        }

        public virtual void CreateContent(bool bInsertScript)
        {
            // Uses the invariant culture so the number has no culture-specific formatting.
            // Overrides in derived controls can build on this base step.
            Attributes["starttabindex"] = tabIndex.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The child gets this control's owner and is appended after the existing children, so it
        /// renders after them.
        /// </summary>
        public GenericControl CreateControl(string aTagName)
        {
            GenericControl ctrl = new GenericControl(owner, aTagName);
            Controls.Add(ctrl);
            return ctrl;
        }

        public string ClassName
        {
            get
            {
                // A missing class attribute reads as "", which AddClass relies on to decide
                // between setting and appending.
                string sValue = Attributes["class"];
                if (sValue == null)
                    sValue = "";
                return sValue;
            }
            set
            {
                Attributes["class"] = value;
            }
        }

        public string Name
        {
            get
            {
                // Name, like ClassName and Tooltip, lives in Attributes, so CopyAttributesFrom
                // replaces it too.
                return Attributes["name"];
            }
            set
            {
                this.SetAttribute("name", value);
            }
        }


        /// <summary>
        /// With no current class the name is set directly. Otherwise the class string is split on
        /// spaces, passed through AlfaStrArray.Adjoin, and joined again with single spaces.
        /// </summary>
        public void AddClass(string aClassName)
        {
            AlfaStrArray arr;
            string sValue = ClassName;
            if (sValue == "")
                sValue = aClassName;
            else
            {
                arr = new AlfaStrArray(sValue, ' ');
                arr.Adjoin(aClassName);
                sValue = arr.ToString(" ");
            }
            ClassName = sValue;
        }

        public virtual string Tooltip
        {
            get
            {
                return Attributes["title"];
            }
            set
            {
                Attributes["title"] = value;
            }
        }

        public void RemoveClass(string aClassName)
        {
            // The class string is split on spaces and joined again with single spaces after
            // AlfaStrArray.Remove.
            AlfaStrArray arr = new AlfaStrArray(ClassName, ' ');
            arr.Remove(aClassName);
            ClassName = arr.ToString(" ");
        }

        /// <summary>
        /// This is an exact, case-sensitive match on tokens split at single spaces. With no class,
        /// ClassName is "" and Split yields one empty token, so HasClass("") returns true.
        /// </summary>
        public bool HasClass(string aClassName)
        {
            bool bHas = false;
            string [] arrNames = ClassName.Split(' ');
            for (int i = 0; i < arrNames.Length; i++)
            {
                if (arrNames[i] == aClassName)
                {
                    bHas = true;
                    break;
                }
            }
            return bHas;
        }


        public static void AddAltAttribute(GenericControl aCtrl,string aValue, IContentProvider anOwner = null)
        {
            // A null owner counts as using ARIA, so the parameterless call path always writes alt.
            // With a non-ARIA owner the call does nothing.
            bool bUseAria = (anOwner==null || anOwner.UseAria);
            if ( bUseAria )
                aCtrl.Attributes["alt"] = aValue;
        }

        public static GenericControl CreateClearDiv()
        {
            return CreateClearDiv(null);
        }

        /// <summary>
        /// The parameterless overload passes a null owner.
        /// </summary>
        public static GenericControl CreateClearDiv(IContentProvider anOwner)
        {
            GenericControl div = new GenericControl(anOwner, "div");
            div.ClassName = "clear";
            return div;
        }

        /// <summary>
        /// Builds div.sys_error_div containing a message span and then a clear div. In debug mode
        /// with a non-empty stack, a stack span follows after the clear div. Both spans get
        /// dir=auto through InnerText.
        /// </summary>
        public static void AddErrorDiv(GenericControl aParent, string aMessage, string aStack, bool bDebugMode)
        {
            GenericControl div = aParent.CreateControl("div");
            div.ClassName = "sys_error_div";
            GenericControl currCtrl = div.CreateControl("span");
            currCtrl.ClassName = "sys_error_msg";
            currCtrl.InnerText = aMessage;
            div.Controls.Add(CreateClearDiv());
            if (bDebugMode && !string.IsNullOrEmpty(aStack))
            {
                currCtrl = div.CreateControl("span");
                currCtrl.ClassName = "sys_error_stack";
                currCtrl.InnerText = aStack;
            }
        }

        public void CopyStylesFrom(HtmlGenericControl aSource)
        {
            // Existing styles are cleared first, so the result holds only the source's keys and
            // not a merge.
            Style.Clear();
            IEnumerator enumer = aSource.Style.Keys.GetEnumerator();
            while (enumer.MoveNext())
            {
                Style[(string)enumer.Current] = aSource.Style[(string)enumer.Current];
            }
        }

        public void CopyAttributesFrom(HtmlGenericControl aSource)
        {
            // Clears every attribute, including class, name and title, before copying the source's
            // attributes in their place.
            Attributes.Clear();
            IEnumerator enumer = aSource.Attributes.Keys.GetEnumerator();
            while (enumer.MoveNext())
            {
                Attributes[(string)enumer.Current] = aSource.Attributes[(string)enumer.Current];
            }
        }

        /// <summary>
        /// The base implementation adds no scripts.
        /// </summary>
        protected virtual void AddHeaderScripts(List<ClientScript> aScripts)
        {

        }

        public virtual void SetAriaRequired()
        {
            Attributes["aria-required"] = "true";
        }

        public string GetInnerHtml()
        {
            // Renders only the child controls, without this element's own tag.
            using (StringWriter sw = new StringWriter())
            {
                RenderChildren(sw);
                string sHtml = sw.ToString();
                return sHtml;
            }
        }

        public string GetOuterHtml()
        {
            using (StringWriter sw = new StringWriter())
            {
                // Renders the element itself, its tag and attributes included, along with its
                // children.
                Render(sw);
                string sHtml = sw.ToString();
                return sHtml;
            }
        }

        #region Styling
        /// <summary>
        /// Applies only to TorlafenControl with a ControlDef; true when the control is an eligible
        /// container not ignoring the skin, or when its parent is such a container and the
        /// control's type can use the skin.
        /// </summary>
        private static bool IsGUISchemeCommonContainerSkinApplicable(IAlfaStyle aCtrl)
        {
            bool bApply = false;
            if (aCtrl is AlfaControl)
            {
                AlfaControl ctrl = (AlfaControl)aCtrl;
                // The outer test needs a ControlDef, and either a type that is not an eligible
                // container or a ControlDef that does not ignore the skin. The inner test then
                // needs either the control itself to be an eligible, non-ignoring container, or an
                // AlfaControl parent that is one while this control's type can use the skin. For
                // example, a plain control inside an eligible, non-ignoring parent passes when
                // CanUseGUISchemeCommonContainerSkin is true for its type.
                if (ctrl.ControlDef != null && (!AlfaControlDef.IsEligableGUISchemeSkinnedContainer(ctrl.Type) || !ctrl.ControlDef.IgnoreGUISchemeCommonContainerSkin))
                {
                    if ((AlfaControlDef.IsEligableGUISchemeSkinnedContainer(ctrl.Type) && ctrl.ControlDef != null && !ctrl.ControlDef.IgnoreGUISchemeCommonContainerSkin) ||
                                (ctrl.Parent is AlfaControl && AlfaControlDef.IsEligableGUISchemeSkinnedContainer((ctrl.Parent as AlfaControl).Type) && (ctrl.Parent as AlfaControl).ControlDef != null && !(ctrl.Parent as AlfaControl).ControlDef.IgnoreGUISchemeCommonContainerSkin &&
                                AlfaControlDef.CanUseGUISchemeCommonContainerSkin(ctrl.Type)))
                    {
                        bApply = true;
                    }
                }
            }
            return bApply;
        }

        public virtual AlfaControlStyle GetStyleToApply(IAlfaStyle aCtrl)
        {
            return GetStyleToApply(owner, aCtrl);
        }
        public static AlfaControlStyle GetStyleToApply(IContentProvider anOwner, IAlfaStyle aCtrl)
        {
            // Without the skin, the control's own style object is returned. With the skin, a new
            // AlfaControlStyle is constructed from it and fields are overwritten from the scheme.
            AlfaControlStyle stl = aCtrl.Style;
            bool bApply = IsGUISchemeCommonContainerSkinApplicable(aCtrl);
            if (bApply)
            {
                stl = new AlfaControlStyle(aCtrl.Style);
                string sType = (aCtrl as ITypedControl).Type;
                // FlowPanel and TableLayoutPanel take only the skin's background and padding.
                // Every other type takes shadow, margin, four borders, radius and font, but keeps
                // its own padding.
                if (sType == "FlowPanel" || sType == "TableLayoutPanel")
                {
                    stl.BgColor = anOwner.GuiScheme.CommonContainerSkin.BgColor;
                    stl.Padding = new AlfaPadding(anOwner.GuiScheme.CommonContainerSkin.Padding);
                }
                else
                {
                    stl.BoxShadow = new BoxShadow(anOwner.GuiScheme.CommonContainerSkin.BoxShadow);
                    stl.Margin = new AlfaPadding(anOwner.GuiScheme.CommonContainerSkin.Margin);
                    stl.BorderLeft = new AlfaBorderStyle(anOwner.GuiScheme.CommonContainerSkin.BorderLeft);
                    stl.BorderRight = new AlfaBorderStyle(anOwner.GuiScheme.CommonContainerSkin.BorderRight);
                    stl.BorderTop = new AlfaBorderStyle(anOwner.GuiScheme.CommonContainerSkin.BorderTop);
                    stl.BorderBottom = new AlfaBorderStyle(anOwner.GuiScheme.CommonContainerSkin.BorderBottom);
                    stl.BorderRadius = anOwner.GuiScheme.CommonContainerSkin.BorderRadius;
                    stl.Font = new TextAttributes(anOwner.GuiScheme.CommonContainerSkin.Font);
                    // This branch falls back to white when the background is empty or transparent,
                    // so a skinned container never renders see-through.
                    if (stl.BgColor.IsEmpty || stl.BgColor == Color.Transparent)
                        stl.BgColor = Color.White;
                }
            }
            return stl;
        }

        public virtual void SetStyleFromControl(AlfaControl aCtrl)
        {
            if (aCtrl.UseStyle || IsGUISchemeCommonContainerSkinApplicable(aCtrl))
            {
                // Because && binds tighter than ||, the font size is emitted when the view exists
                // and is a guide page view, or when the ControlDef asks for the design font size.
                SetFullControlStyle(aCtrl, aCtrl.View != null && aCtrl.View.IsGuidePageView || aCtrl.ControlDef.UseDesignFontSize);
            }
        }

        public virtual void SetFullControlStyle(IAlfaStyle aCtrl, bool bFontSize, bool bInTableLayoutPanel = false)
        {
            // Borders, colors and shadow are always applied. The other steps run only for typed
            // controls whose Type is not "Button", so untyped controls get just these three.
            SetBordersFromControl(aCtrl);
            SetColorsFromControl(aCtrl);
            SetBoxShadowFromControl(aCtrl);
            if (aCtrl is ITypedControl && (aCtrl as ITypedControl).Type != "Button")
            {
                SetTextAlignmentFromControl(aCtrl);
                SetPaddingFromControl(aCtrl, bInTableLayoutPanel);
                AlfaControlStyle stl = GetStyleToApply(aCtrl);
                // Radius and line height are written only when positive, in px.
                if (stl.BorderRadius > 0)
                {
                    Style["border-radius"] = stl.BorderRadius.ToString() + "px";
                }
                if (stl.LineHeight > 0)
                {
                    Style["line-height"] = stl.LineHeight.ToString() + "px";
                }
                TextAttributes fnt = stl.Font;
                // Bold, italic and underline only ever add CSS; a false flag leaves any earlier
                // value in place.
                if ( bFontSize )
                    Style["font-size"] = fnt.Size.ToString() + "px";
                if (fnt.Bold)
                    Style["font-weight"] = "bold";
                if (fnt.Italic)
                    Style["font-style"] = "italic";
                if (fnt.Underline)
                    Style["text-decoration"] = "underline";
            }
        }

        public virtual void SetBordersFromControl(IAlfaStyle aCtrl)
        {
            AlfaControlStyle stl = GetStyleToApply(aCtrl);
            // Left and right go through PageDirectionSupport with the owner, while top and bottom
            // are fixed. All four are always written, so a zero width still yields "0px solid
            // <color> !important".
            Style[PageDirectionSupport.BorderLeftStyleProperty(owner)] = stl.BorderLeft.Border.ToString() + "px solid " + ColorTranslator.ToHtml(stl.BorderLeft.Color) + " !important";
            Style[PageDirectionSupport.BorderRightStyleProperty(owner)] = stl.BorderRight.Border.ToString() + "px solid " + ColorTranslator.ToHtml(stl.BorderRight.Color) + " !important";
            Style["border-top"] = stl.BorderTop.Border.ToString() + "px solid " + ColorTranslator.ToHtml(stl.BorderTop.Color) + " !important";
            Style["border-bottom"] = stl.BorderBottom.Border.ToString() + "px solid " + ColorTranslator.ToHtml(stl.BorderBottom.Color) + " !important";
        }

        public virtual void SetColorsFromControl(IAlfaStyle aCtrl)
        {
            AlfaControlStyle stl = GetStyleToApply(aCtrl);
            // Empty or transparent colors are skipped, so the inherited CSS value stays in effect.
            if (stl.BgColor != Color.Empty && stl.BgColor != Color.Transparent)
                Style["background-color"] = ColorTranslator.ToHtml(stl.BgColor);
            if (stl.Font.Color != Color.Empty && stl.Font.Color != Color.Transparent)
                Style["color"] = ColorTranslator.ToHtml(stl.Font.Color);
        }

        public virtual void SetBoxShadowFromControl(IAlfaStyle aCtrl)
        {
            AlfaControlStyle stl = GetStyleToApply(aCtrl);
            BoxShadow bs = stl.BoxShadow;
            if (!bs.IsEmpty)
            {
                // The horizontal offset is mirrored for right-to-left. For example, XOffset 3,
                // YOffset 2, BlurRadius 4 and Spread 0 under RTL give "-3px 2px 4px 0px <color>
                // !important".
                int nXOffset = bs.XOffset * (owner.IsRTL ? -1 : 1);
                Style["box-shadow"] = nXOffset.ToString(CultureInfo.InvariantCulture) + "px " +
                                      bs.YOffset.ToString(CultureInfo.InvariantCulture) + "px " +
                                      bs.BlurRadius.ToString(CultureInfo.InvariantCulture) + "px " +
                                      bs.Spread.ToString(CultureInfo.InvariantCulture) + "px " +
                                      ColorTranslator.ToHtml(bs.Color) + " !important";
            }
        }

        public virtual void SetTextAlignmentFromControl(IAlfaStyle aCtrl)
        {
            SetTextHorizontalAlignmentFromControl(aCtrl);
            SetTextVerticalAlignmentFromControl(aCtrl);
        }

        protected virtual void SetTextHorizontalAlignmentFromControl(IAlfaStyle aCtrl)
        {
            // This reads the control's own style, not the skinned one. Center uses inline
            // text-align, Left and Right add classes instead, and any other value leaves alignment
            // untouched.
            switch (aCtrl.Style.Font.HorAlign)
            {
                case HorAlignment.Center:
                    {
                        Style["text-align"] = "center";
                        break;
                    }
                case HorAlignment.Left:
                    {
                        AddClass("torlafen_tal");
                        break;
                    }
                case HorAlignment.Right:
                    {
                        AddClass("torlafen_tar");
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }


        protected virtual void SetTextVerticalAlignmentFromControl(IAlfaStyle aCtrl)
        {
            // A hidden control is skipped entirely; otherwise the GVText branches would replace
            // display:none with flex.
            if (!IsDisplayNone)
            {
                switch (aCtrl.Style.Font.VerAlign)
                {
                    case VerAlignment.Center:
                        {
                            Style["vertical-align"] = "middle";
                            // For GVText, vertical-align alone does not centre the text, so it
                            // becomes a flex column with centred content. The Bottom case below
                            // uses flex-end the same way.
                            if (aCtrl is ITypedControl && (aCtrl as ITypedControl).Type == "GVText")
                            {
                                Style["display"] = "flex";
                                Style["justify-content"] = "center";
                                Style["flex-direction"] = "column";
                            }
                            break;
                        }
                    case VerAlignment.Top:
                        {
                            Style["vertical-align"] = "top";
                            break;
                        }
                    case VerAlignment.Bottom:
                        {
                            Style["vertical-align"] = "bottom";
                            if (aCtrl is ITypedControl && (aCtrl as ITypedControl).Type == "GVText")
                            {
                                Style["display"] = "flex";
                                Style["justify-content"] = "flex-end";
                                Style["flex-direction"] = "column";
                            }
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }

        public static bool IgnorePadding(AlfaControl aControl)
        {
            // True only for a GroupBox with SubType "Attributes" shown in ObjectView mode. The
            // control's View must not be null.
            bool bIgnore = aControl.View.ObjectViewMode == ObjectViewMode.ObjectView &&
                            aControl.Type == "GroupBox" &&
                            aControl.SubType == "Attributes";
            return bIgnore;
        }

        public virtual void SetPaddingFromControl(IAlfaStyle aCtrl, bool bInTableLayoutPanel)
        {
            AlfaControlStyle stl = GetStyleToApply(aCtrl);
            string sPaddingLeft = stl.Padding.Left.ToString();
            string sPaddingRight = stl.Padding.Right.ToString();
            bool bSkip = aCtrl is AlfaControl && IgnorePadding(aCtrl as AlfaControl);
            // The CSS order is top, right, bottom, left, with the sides swapped under RTL. For
            // example, Top 1, Right 10, Bottom 2 and Left 5 give "1px 10px 2px 5px !important" in
            // LTR and "1px 5px 2px 10px !important" in RTL.
            if ( !bSkip )
                Style["padding"] = string.Format("{0}px {1}px {2}px {3}px !important", stl.Padding.Top, owner.IsRTL ? sPaddingLeft : sPaddingRight, stl.Padding.Bottom, owner.IsRTL ? sPaddingRight : sPaddingLeft);
            // Margin is left out inside a TableLayoutPanel; elsewhere it is written with the same
            // side swap as padding.
            if ( !bInTableLayoutPanel)
            {
                string sMarginLeft = stl.Margin.Left.ToString();
                string sMarginRight = stl.Margin.Right.ToString();
                Style["margin"] = string.Format("{0}px {1}px {2}px {3}px !important", stl.Margin.Top, owner.IsRTL ? sMarginLeft : sMarginRight, stl.Margin.Bottom, owner.IsRTL ? sMarginRight : sMarginLeft);
            }
        }

        #endregion

        public GenericControl GetFirstChildByTagName(string aTagName)
        {
            // Searches direct children only, with a case-sensitive tag match. Children that are
            // not GenericControl are skipped, and the method returns null when nothing matches.
            for (int i = 0; i < Controls.Count; i++)
            {
                GenericControl ctrl = Controls[i] as GenericControl;
                if (ctrl != null && ctrl.TagName == aTagName)
                    return ctrl;
            }
            return null;
        }

        public void SetTabIndexAttribute(int aTabIndex)
        {
            // Unlike the TabIndex property, this writes the real tabindex attribute right away.
            Attributes["tabindex"] = aTabIndex.ToString(CultureInfo.InvariantCulture);
        }

        public static void SetBackImageFromDef(GenericControl aCtrl, BackgroundPictureDef pDef)
        {
            aCtrl.Style["background-image"] = "url('" + AlfaRunTimeEnv.GetGalleryIconFullPath(pDef.IconName, pDef.IconType) + "')";
            // A position of "" leaves background-position unset. The repeat value is always
            // written.
            if (pDef.Position != "")
                aCtrl.Style["background-position"] = pDef.Position;
            aCtrl.Style["background-repeat"] = pDef.Repeat ? "repeat" : "no-repeat";
        }

        public static string GetScriptControlId(string parentId)
        {
            // For example, "grid1" becomes "grid1_scr".
            return parentId + "_scr";
        }

        public virtual void RestoreVisualState(AlfaActionInfo anActionInfo)
        {

        }
        
        public  GenericControl CreatePanelContainerDiv()
        {
            GenericControl container = this.CreateControl("div");
            // The container is appended as a child before it is set up, so it renders after any
            // existing children.
            SetupPanelContainerDiv( container );
            return container;
        }


        public void SetupPanelContainerDiv( GenericControl aContainer )
        {
            // Replaces the whole class attribute rather than adding to it. The zero offsets on all
            // four sides, together with absolute positioning, stretch the div over its nearest
            // positioned ancestor.
            aContainer.ClassName = "panel_container";
            aContainer.Style["position"] = "absolute";
            aContainer.Style["top"] = "0px";
            aContainer.Style["left"] = "0px";
            aContainer.Style["right"] = "0px";
            aContainer.Style["bottom"] = "0px";
        }
        
        
        /// <summary>
        /// Each property resolves its named SVG gallery icon on every access; nothing is cached.
        /// </summary>
        public class SysGalleryImagePaths
        {
            public static string CaretUpGrey
            {
                get
                {
                    return AlfaRunTimeEnv.GetGalleryIconFullPath("DlCaretUpDarkGrey", AlfaIconType.SVG);
                }
            }

            public static string CaretDownGrey
            {
                get
                {
                    return AlfaRunTimeEnv.GetGalleryIconFullPath("DlCaretDownDarkGrey", AlfaIconType.SVG);
                }
            }

            public static string CaretLeftGrey
            {
                get
                {
                    return AlfaRunTimeEnv.GetGalleryIconFullPath("DlCaretLeftDarkGrey", AlfaIconType.SVG);
                }
            }

            public static string CaretRightGrey
            {
                get
                {
                    return AlfaRunTimeEnv.GetGalleryIconFullPath("DlCaretRightDarkGrey", AlfaIconType.SVG);
                }
            }

            public static string CheckSignGrey
            {
                get
                {
                    return AlfaRunTimeEnv.GetGalleryIconFullPath("DlCheckOnDarkGrey", AlfaIconType.SVG);
                }
            }

            public static string CloseCross
            {
                get
                {
                    return AlfaRunTimeEnv.GetGalleryIconFullPath("DlCloseCrossDark", AlfaIconType.SVG);
                }
            }
            
            public static string SelectAll
            {
                get
                {
                    return AlfaRunTimeEnv.GetGalleryIconFullPath("DlSelectAllDarkGrey", AlfaIconType.SVG);
                }
            }
            
            public static string UnselectAll
            {
                get
                {
                    return AlfaRunTimeEnv.GetGalleryIconFullPath("DlUnselsectAllDarkGrey", AlfaIconType.SVG);
                }
            }
            
            public static string PopupBtnCloseOk
            {
                get
                {
                    return AlfaRunTimeEnv.GetGalleryIconFullPath("DlOkCloseDarkGrey", AlfaIconType.SVG);
                }
            }
            
            public static string PopupBtnCloseCancel
            {
                get
                {
                    return AlfaRunTimeEnv.GetGalleryIconFullPath("DlCancelCloseDarkGrey", AlfaIconType.SVG);
                }
            }
            
            public static string SearchLensGrey
            {
                get
                {
                    return AlfaRunTimeEnv.GetGalleryIconFullPath("DlLensDarkGrey", AlfaIconType.SVG);
                }
            }
        }

        /// <summary>
        /// AddInplaceEditMouseHandler emits script that creates the client handler under JsVarName.
        /// It passes the marker class and click attribute name so the handler can find elements.
        /// AddCtrlAttributes marks each editable element with those names.
        /// </summary>
        public class InplaceEditing
        {
            public enum Source
            {
                ObjectView,
                Dataset
            }

            private const string ControlClass = "_inpl_edt_ctrl";
            private const string PartialSpriteAttrName = "_part_sprite";
            private const string ClickAttribute = "onimplaceclick";

            public const string JsVarName = "_implaceeditmousehandler";

            public const string InplaceEditSourceAttrName = "src";

 
            /// <summary>
            /// Client side name for method to be ran of after imlpace editor is set to visible (the editor and its messages are in view)
            /// </summary>
            public const string AfterEditorMsgClientScript = "after_edt_msg_client_script";
 
            public static void AddCtrlAttributes(GenericControl aCtrl, string poId, string ctrlId, Source aSource, bool bShowPartialSprite)
            {
                // For example, poId "p1", ctrlId "c2" and ObjectView produce
                // "_implaceeditmousehandler.OnSpriteClicked('p1','c2','ObjectView')".
                aCtrl.Attributes[ClickAttribute] = JsVarName + ".OnSpriteClicked('" + poId + "','" + ctrlId + "','" + aSource.ToString() + "')";
                if (bShowPartialSprite)
                    aCtrl.Attributes[PartialSpriteAttrName] = "true";
                aCtrl.AddClass(ControlClass);
                // Overwrites the control's ID with the client form; GetCtrlId reverses this
                // mapping.
                aCtrl.ID = GetClientCtrlId(ctrlId);
            }

 
            public static void AddInplaceEditMouseHandler(IContentProvider anOwner)
            {
                string sSrc = AlfaRunTimeEnv.GetGalleryIconFullPath("Edit", AlfaIconType.SVG);
                anOwner.AddContentObject("", null, "ImplaceEditMouseHandler.prototype.Create('" + JsVarName + "','" + sSrc + "','" + ControlClass + "','" + ClickAttribute + "')");
            }

            public static string GetClientCtrlId(string alfaCtrId)
            {
                // For example, "price" becomes "price_edtbl_val".
                return alfaCtrId + "_edtbl_val";
            }

            public static string GetCtrlId(string clientCtrId)
            {
                // Removes every occurrence of the suffix, not only a trailing one. For example,
                // "price_edtbl_val" gives back "price".
                return clientCtrId.Replace("_edtbl_val", "");
            }

        }

    }

}
