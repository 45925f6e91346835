using System;
using System.Globalization;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    /// <summary>
    /// A view placed on a splash screen page: a cell rectangle (Left, Top, ColSpan, RowSpan) of the
    /// page's table layout, kept in its control definition, showing the view a bookmark points at.
    /// </summary>
    public class SplashScreenViewControl : SplashScreenItem
    {
        SplashScreenPage page;
        AlfaControlDef def;
        AppBookMark bookmark;

        public SplashScreenViewControl(SplashScreenPage aPage, AlfaControlDef aDef, AppBookMark aBmk) : base(aPage.Builder)
        {
            page = aPage;
            def = aDef;
            bookmark = aBmk;
            // A stored control names its bookmark in Source; a new one gets the bookmark of the
            // current view and its Source is set when the splash screen is saved.
            if ((bookmark == null) && (builder != null) && AlfaPresentationSplashScreenBuilder.IsBookmarkSource(builder.ModelSource, def.Source))
            {
                bookmark = AppBookMarkManager.ReadBookmark(builder.ModelSource, new AlfaReference(def.Source));
            }
            if (def.ColSpan < 1) { def.ColSpan = 1; }
            if (def.RowSpan < 1) { def.RowSpan = 1; }
        }

        /// <summary>
        /// A presentation control of sub-type View, the control that embeds another view.
        /// </summary>
        public static AlfaControlDef CreateControlDef()
        {
            AlfaControlDef ctrlDef = new AlfaControlDef();
            ctrlDef.Type = ControlTypeNames.Presentation;
            ctrlDef.SubType = ControlSubtypeNames.View;
            ctrlDef.Name = "vc_" + AlfaGuid.New();
            ctrlDef.Dock = "Fill";
            return ctrlDef;
        }

        public SplashScreenPage Page { get { return page; } }
        public AlfaControlDef Def { get { return def; } }
        public AppBookMark Bookmark { get { return bookmark; } }
        public string Name { get { return def.Name; } }

        /// <summary>
        /// The caption typed in for the control, else the caption (or name) of its bookmark.
        /// </summary>
        public string Caption
        {
            get
            {
                string ret = def.Caption;
                if (string.IsNullOrEmpty(ret) && (bookmark != null))
                {
                    ret = string.IsNullOrEmpty(bookmark.Caption) ? bookmark.Name : bookmark.Caption;
                }
                return ret ?? "";
            }
            set { def.Caption = value; }
        }

        public int Left
        {
            get { return def.Left; }
            set { def.Left = value; }
        }
        public int Top
        {
            get { return def.Top; }
            set { def.Top = value; }
        }
        public int ColSpan
        {
            get { return def.ColSpan; }
            set { def.ColSpan = value; }
        }
        public int RowSpan
        {
            get { return def.RowSpan; }
            set { def.RowSpan = value; }
        }

        // String forms edited in the property grid, chosen from the lists the descriptor offers.
        public string LeftStr
        {
            get { return Left.ToString(CultureInfo.InvariantCulture); }
            set { Left = int.Parse(value, CultureInfo.InvariantCulture); }
        }
        public string TopStr
        {
            get { return Top.ToString(CultureInfo.InvariantCulture); }
            set { Top = int.Parse(value, CultureInfo.InvariantCulture); }
        }
        public string ColSpanStr
        {
            get { return ColSpan.ToString(CultureInfo.InvariantCulture); }
            set { ColSpan = int.Parse(value, CultureInfo.InvariantCulture); }
        }
        public string RowSpanStr
        {
            get { return RowSpan.ToString(CultureInfo.InvariantCulture); }
            set { RowSpan = int.Parse(value, CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// True when the cell lies in the rectangle the control covers.
        /// </summary>
        public bool Contains(int iCol, int iRow)
        {
            return (iCol >= Left) && (iCol < Left + ColSpan) && (iRow >= Top) && (iRow < Top + RowSpan);
        }
    }
}
