/*
 * An HtmlGenericControl subclass with helpers for class lists, right-to-left spacing,
 * placeholders, and rendering a control to an HTML string. A control built with an owning
 * ContentProvider takes the provider's path marker and an IRuntimePathManager from the
 * presentation manager's service provider. The icon-path helpers use both of these, so only such
 * controls can call them. Controls built from a tag name alone, as CreateControl and
 * CreateClearDiv do, have no owner, marker or path manager. Subclasses override CreateContent to
 * add children, and ContentProvider collects the result through GetOuterHtml.
 */
namespace PrideRen.LegacyHTML
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Microsoft.Extensions.DependencyInjection;
    using QuanoLix;
    using System.IO;
    using PrideRen.Html;
    using AlfaCore;
    using AlfaCore.Infrastructure;

    public partial class GenericControl : HtmlGenericControl
    {
        public const string FocusMarkerClass = "fcs";
        public const string FocusableClass = "focusable";
        /// <summary>
        /// Only written out as the starttabindex attribute in CreateContent; it never sets the
        /// tabindex attribute itself.
        /// </summary>
        protected int tabIndex = 0;
        protected ContentProvider owner;

        protected readonly IRuntimePathManager _runtimePathManager;
        private readonly string _relativePathMarker;

        public GenericControl( ContentProvider anOwner, string aTagName ) : base(aTagName)
        {
            _relativePathMarker = anOwner.RelativePathMarker;
            // GetRequiredService throws if no IRuntimePathManager is registered, so construction
            // fails rather than yielding a half-initialised control.
            _runtimePathManager = anOwner.PresentationManager.ModelSource.ServiceProvider.GetRequiredService<IRuntimePathManager>();
            owner = anOwner;
        }

        /// <summary>
        /// Leaves owner, the marker and the path manager null.
        /// </summary>
        public GenericControl(string aTagName) : base(aTagName)
        {
        }

        public virtual void SetName(string aStr)
        {
            Name = aStr;
        }

        public ContentProvider Owner
        {
            get {return owner;}
        }

        protected string GenerateUrlTemplate(string relativePath)
        {
            // With marker "X" and path "/img/a.gif" the result is "X/img/a.gif X" with no space,
            // the path enclosed between two copies of the marker.
            return $"{_relativePathMarker}{relativePath}{_relativePathMarker}";
        }

        protected string GenerateSmallIconPath(string iconName)
        {
            var path = _runtimePathManager.GetGalleryIconVirtualPath(iconName, AlfaIconType.Small);
            return GenerateUrlTemplate(path);            
        }
        
        protected string GenerateSVGIconPath(string iconName)
        {
            var path = _runtimePathManager.GetGalleryIconVirtualPath(iconName, AlfaIconType.SVG);
            return GenerateUrlTemplate(path);            
        }

        protected string GenerateSystemIconPath(string iconName)
        {
            var path = _runtimePathManager.GetSystemIconVirtualPath(iconName);
            return GenerateUrlTemplate(path);
        }

        /// <summary>
        /// Holds the text to restore when the control is enabled; subclasses set it.
        /// </summary>
        protected string placeholder = "";

        /// <summary>
        /// Declared with new, so this logic runs only when the property is reached through a
        /// GenericControl-typed reference.
        /// </summary>
        public new bool Disabled
        {
            set
            {
                if (value == true)
                {
                    // Passing an empty string makes SetPlaceholderAttribute remove the attribute.
                    SetPlaceholderAttribute("");
                }
                else
                {
                    SetPlaceholderAttribute(placeholder);
                }
                base.Disabled = value;
            }
            get
            {
                return base.Disabled;
            }
        }

        /// <summary>
        /// A null or empty value removes the attribute. Any other value is written only while the
        /// control is not disabled.
        /// </summary>
        public virtual void SetPlaceholderAttribute(string aStr)
        {
            if (string.IsNullOrEmpty(aStr))
                Attributes.Remove("placeholder");
            else if (!Disabled) 
                Attributes["placeholder"] = aStr;
        }

        public virtual int TabIndex
        {
            set { tabIndex = value; }
            get { return tabIndex; }
        }

        public override string InnerText
        {
            // The dir="auto" attribute is added on every assignment, so the browser picks the text
            // direction from the content.
            set { Attributes["dir"] = "auto"; base.InnerText = value; }
            get
            {
                return base.InnerText;
            }
        }

        public void SetAriaDescribedBy( string anId )
        {
            Attributes["aria-describedby"] = anId;
        }

        /// <summary>
        /// The four spacing setters and the two position setters swap sides for right-to-left
        /// layouts; SetLeftPadding("4px", true) writes padding-right: 4px.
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
            // The tab index uses the invariant culture, so the digits never depend on the server
            // locale.
            Attributes["starttabindex"] = tabIndex.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The child has no owner, so it cannot use the icon-path helpers. It is returned so
        /// callers can chain further children onto it.
        /// </summary>
        public GenericControl CreateControl(string aTagName)
        {
            GenericControl res = new GenericControl(aTagName);
            Controls.Add(res);

            return res;
        }
        
        public string ClassName
        {
            get 
            {
                // A missing class attribute comes back as "", which AddClass relies on for its
                // empty check.
                string str = Attributes["class"];
                if (string.IsNullOrEmpty(str))
                    str = "";
                return str; 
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
                return Attributes["name"];
            }
            set
            {
                SetAttribute("name", value);
            }
        }

        /// <summary>
        /// With no existing class the name is stored as is. Otherwise the current list is split on
        /// spaces, the name goes through AlfaStrArray.Adjoin, and the list is joined again with
        /// single spaces.
        /// </summary>
        public void AddClass(string aClassName)
        {
            string cname = ClassName;

            if (cname == "")
                cname = aClassName;
            else
            {
                AlfaStrArray ar = new QuanoLix.AlfaStrArray(cname, ' ');
                ar.Adjoin(aClassName);
                cname = ar.ToString(" ");
            }

            ClassName = cname;
        }

        public virtual string Tooltip
        {
            set
            {
                Attributes[ "title" ] = value;
            }
            get
            {
                return Attributes[ "title" ];
            }
        }

        public void RemoveClass(string aClassName)
        {
            AlfaStrArray ar = new QuanoLix.AlfaStrArray(ClassName, ' ');
            ar.Remove(aClassName);
            ClassName = ar.ToString(" ");
        }

        public bool HasClass(string aClassName)
        {
            bool have = false;

            // An exact, case-sensitive match on space-separated tokens; "btn" does not match
            // "btn-primary".
            string[] lst = ClassName.Split(new char[] { ' ' });
            foreach(string val in lst)
                if (val == aClassName)
                {
                    have = true;
                    break;
                }

                return have;
        }

        public static GenericControl CreateClearDiv()
        {
            GenericControl res = new GenericControl("div");
            res.ClassName = "clear";

            return res;
        }
        
        public void CopyStylesFrom(HtmlGenericControl aSource)
        {
            // Clears first, so this replaces the style set rather than merging with it;
            // CopyAttributesFrom below does the same for attributes.
            Style.Clear();
            var k = aSource.Style.Keys.GetEnumerator();
            while(k.MoveNext())
                Style[ (string)k.Current ] = aSource.Style[ (string)k.Current ];
        }

        public void CopyAttributesFrom(HtmlGenericControl aSource)
        {
            Attributes.Clear();
            var k = aSource.Attributes.Keys.GetEnumerator();
            while(k.MoveNext())
                Attributes[ (string)k.Current ] = aSource.Attributes[ (string)k.Current ];
        }

        /// <summary>
        /// Renders only the children into a fresh writer, leaving out this control's own tag.
        /// </summary>
        public string GetInnerHtml()
        {
            using(StringWriter sw = new StringWriter())
            {
                RenderChildren(sw);
                return sw.ToString();
            }
        }

        public string GetOuterHtml()
        {
            using(StringWriter sw = new StringWriter())
            {
                Render(sw);
                return sw.ToString();
            }
        }

        /// <summary>
        /// Searches direct children only, skips children that are not GenericControl, compares tag
        /// names case-sensitively and returns null when none match.
        /// </summary>
        public GenericControl GetFirstChildByTagName(string aTagName)
        {
            int cnt = Controls.Count;
            for(int i = 0; i < cnt; i++)
            {
                GenericControl ctrl = Controls[i] as GenericControl;
                if (ctrl != null && ctrl.TagName == aTagName)
                    return ctrl;
            }

            return null;
        }

        /// <summary>
        /// Writes the attribute at once and leaves the TabIndex property unchanged.
        /// </summary>
        public void SetTabIndexAttribute(int aTabIndex)
        {
            Attributes["tabindex"] = aTabIndex.ToString(CultureInfo.InvariantCulture);
        }

        public static void SetBackImageFromDef(GenericControl aCtrl, BackgroundPictureDef pDef)
        {
            // Uses the full gallery path from AlfaRunTimeEnv, not the marker template used by the
            // instance icon helpers.
            aCtrl.Style["background-image"] = "url('"+ AlfaCore.AlfaRunTimeEnv.GetGalleryIconFullPath(pDef.IconName, pDef.IconType) + "')";
            if (pDef.Position != "")
                aCtrl.Style["background-position"] = pDef.Position;
            aCtrl.Style["background-repeat"] = pDef.Repeat ? "repeat" : "no-repeat";
        }
    }
}
