using TorlafenCore;
using QuanoLix;
using System.Xml.Serialization;

namespace ZendeLin
{
    /// <summary>
    /// Each template class only declares the fields shown in the property grid. The first attribute
    /// argument is the caption shown, the second is a key string, and Group sorts the field into a
    /// grid category.
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class WelcomePaneTemplate : DesignerNodeTemplate 
    {
        [TorlafenDMemberAttribute("Welcome Name Text", "Name", Group = "Welcome Panel Details")]
        public string name;
        [TorlafenDMemberAttribute("Welcome Description", "Description", Group = "Welcome Panel Details")]
        public string description;
        [TorlafenDMemberAttribute("Welcome Description Tooltip", "Tooltip", Group = "Welcome Panel Details")]
        public string tooltip;
        [TorlafenDMemberAttribute("Welcome Description Text Alignment", "DescriptionAlign", Group = "Welcome Panel Details")]
        public string descriptionAlign;
        /// <summary>
        /// The filter uses the file-dialog format of alternating "label|pattern" pairs, so the
        /// number of '|' separators must stay odd. FileMustExist makes the picker accept only
        /// existing files.
        /// </summary>
        [TorlafenDMemberAttribute("Welcome Name Picture", "NamePictureSrc", DesignEditorType = TorlafenPropGridEditorTypes.Imagefile,
         FileFilter = "Gif Files (*.gif)|*.gif|JPG Files (*.jpg)|*.jpg|JPE Files (*.jpe)|*.jpe|PNG Files (*.png)|*.png", FileMustExist = true, Group = "Welcome Panel Details")]        
        public string namePictureSrc;
        [TorlafenDMemberAttribute("Welcome Name Picture Alt", "NamePictureAlt", Group = "Welcome Panel Details")]
        public string namePictureAlt;
        /// <summary>
        /// This uses the same four image types as the other picture fields. Change every copy
        /// together if the list of allowed formats changes.
        /// </summary>
        [TorlafenDMemberAttribute("Logo", "LogoSrc", DesignEditorType = TorlafenPropGridEditorTypes.Imagefile, FileFilter = "Gif Files (*.gif)|*.gif|JPG Files (*.jpg)|*.jpg|JPE Files (*.jpe)|*.jpe|PNG Files (*.png)|*.png",
             FileMustExist = true, Group = "Welcome Panel Details")]
        public string logoSrc;
        [TorlafenDMemberAttribute("Logo URL", "LogoUrl", Group = "Welcome Panel Details")]
        public string logoUrl;
        [TorlafenDMemberAttribute("Logo Image Alt Text", "LogoAlt", Group = "Welcome Panel Details")]
        public string logoAlt;
        [TorlafenDMemberAttribute("Welcome Description Background Image", "DescrBackgroundImage", DesignEditorType = TorlafenPropGridEditorTypes.Imagefile, 
            FileFilter = "Gif Files (*.gif)|*.gif|JPG Files (*.jpg)|*.jpg|JPE Files (*.jpe)|*.jpe|PNG Files (*.png)|*.png", FileMustExist = true, Group = "Welcome Panel Details")]
        public string descrBackgroundImage;
        /// <summary>
        /// This is a bool, so the grid shows it as a true/false toggle rather than free text.
        /// </summary>
        [TorlafenDMemberAttribute("Repeat Background Image", "DescrBackgroundImageRepeat", Group = "Welcome Panel Details")]
        public bool bDescrBackgroundImageRepeat;
    }
    /// <summary>
    /// This inherits the link fields from AppLinkTemplate and adds the search-only settings under
    /// their own group.
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class SearchTemplate : AppLinkTemplate 
    {
        [TorlafenDMemberAttribute("Visible", "Visible", Group = "Search Field Details")]
        public bool bVisible;
        /// <summary>
        /// The Description text appears as the help line for this field in the grid.
        /// </summary>
        [TorlafenDMemberAttribute("Auto-Fill", "UseLookAhead", Description = "Show auto-fill matches in drop-down field when typing in search pattern.", Group = "Search Field Details")]
        public bool bUseLookAhead;
        [TorlafenDMemberAttribute("Auto-Fill Drop-Down Columns", "LookAheadColumsStr", Description = "Comma-separated zero-based column numbers will be displayed for the result data in the drop-down menu via the auto-fill functionality.", Group = "Search Field Details")]
        public bool lookAheadColumsStr;
        
    } 
    /// <summary>
    /// This adds no fields, so the grid shows only what AppLinkTemplate declares.
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class NavigatorAppLinkTemplate : AppLinkTemplate
    {

    }
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class NavigatorItemTemplate : LinkTemplate
    {
        [TorlafenDMemberAttribute("Topic Page Header", "TopicPageHeader", Group = "Topic Page Details")]
        public string topicPageHeader;        
        /// <summary>
        /// The Memo editor allows multi-line text, unlike the single-line default used for the
        /// header.
        /// </summary>
        [TorlafenDMemberAttribute("Topic Page Text", "TopicPageText", DesignEditorType = TorlafenPropGridEditorTypes.Memo, Group = "Topic Page Details")]
        public string topicPageText;
        /// <summary>
        /// IsEditable = false blocks direct typing in the cell. The NavigatorItemList editor is
        /// then the route for changing the list.
        /// </summary>
        [TorlafenDMemberAttribute("Sub-Items", "Items", IsEditable = false, DesignEditorType = TorlafenPropGridEditorTypes.NavigatorItemList, Group = "Navigator Item Details")]
        public string items;
        [TorlafenDMemberAttribute("Topics", "Topics", IsEditable = false, DesignEditorType = TorlafenPropGridEditorTypes.NavigatorItemList, Group = "Navigator Item Details")]
        public string topics;

    } 


    /// <summary>
    /// Top-level navigator. Its items use the same list editor as the sub-items of
    /// NavigatorItemTemplate.
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class NavigatorTemplate : DesignerNodeTemplate
    {
        [TorlafenDMemberAttribute("Items", "Items", IsEditable = false, DesignEditorType = TorlafenPropGridEditorTypes.NavigatorItemList, Group = "Navigator Details")]
        public string items;
        [TorlafenDMemberAttribute("Not Shown", "NotShown", Group = "Navigator Details")]
        public bool bNotShown;    
    } 
    /// <summary>
    /// These are fields shared by start pages and start views. Both subclasses inherit Name and the
    /// assistant URL and show them ungrouped.
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class StartPageBaseTemplate : DesignerNodeTemplate
    {        
        [TorlafenDMemberAttribute("Name", "Name")]
        public string name;
        [TorlafenDMemberAttribute("Automated Assistant URL", "AutomatedHelpIndex")]
        public string automatedHelpIndex;
    } 
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class StartPageTemplate : StartPageBaseTemplate
    {
        /// <summary>
        /// The key strings carry a "GP" prefix that the field names lack, so match on the key, not
        /// the field name.
        /// </summary>
        [TorlafenDMemberAttribute("Assembly Name", "GPAssemblyName")]
        public string assemblyName;
        [TorlafenDMemberAttribute("Assembly Class", "GPAssemblyClass")]
        public string assemblyClass;
    } 
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class StartViewTemplate : StartPageBaseTemplate
    {        
        [TorlafenDMemberAttribute("Caption", "Caption")]
        public string caption;
        [TorlafenDMemberAttribute("Fixed Width", "FixedWidth")]
        public string fixedWidth;
    } 
    /// <summary>
    /// Project-wide layout settings. The fields are grouped by the part of the portal they affect.
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class ProjectTemplate : DesignerNodeTemplate
    {
        [TorlafenDMemberAttribute("Name", "Name")]        
        public string name;
        /// <summary>
        /// This is shown but read-only in the grid.
        /// </summary>
        [TorlafenDMemberAttribute("Default Language", "DefaultLanguage", IsReadOnly=true)]
        public int defaultLanguage;
        [TorlafenDMemberAttribute("Topic Page Header Alignment", "TopicPageHeaderAlign", Group = "Topics Pages Layout")]
        public string topicPageHeaderAlign;
        [TorlafenDMemberAttribute("Topic Page Text Alignment", "TopicPageTextAlign", Group = "Topics Pages Layout")]
        public string topicPageTextAlignAlign;
        [TorlafenDMemberAttribute("Topic Header Alignment", "TopicHeaderAlign", Group = "Topics Layout")]        
        public string topicHeaderAlign;
        [TorlafenDMemberAttribute("Topic Picture Vertical Alignment", "TopicPictureAlign", Group = "Topics Layout")]        
        public string topicPictureAlign;
        [TorlafenDMemberAttribute("Center Topic Cell Content", "CenterTopicCellContent", Group = "Topics Layout")]
        public string bCenterTopicCellContent;
        [TorlafenDMemberAttribute("Draw Grid in Expansion", "DrawGridInExpantion", Group = "Navigator Menu Appearance")]
        public bool drawGridInExpantion;
        [TorlafenDMemberAttribute("Click Text to Expand", "ClickOnTextExpand", Group = "Navigator Menu Behavior")]
        public bool bClickOnTextExpand;
        [TorlafenDMemberAttribute("Expanded Bullet Image", "NavItemOpenedSrc", DesignEditorType = TorlafenPropGridEditorTypes.Imagefile,
            FileFilter = "Gif Files (*.gif)|*.gif|JPG Files (*.jpg)|*.jpg|JPE Files (*.jpe)|*.jpe|PNG Files (*.png)|*.png", FileMustExist = true, Group = "Navigator Menu Appearance")]
        public string navItemOpenedSrc;
        [TorlafenDMemberAttribute("Expanded Bullet Image Alt Text", "NavItemOpenedAlt", Group = "Navigator Menu Appearance")]
        public string navItemOpenedAlt;
        [TorlafenDMemberAttribute("Collapsed Bullet Image", "NavItemClosedSrc", DesignEditorType = TorlafenPropGridEditorTypes.Imagefile,
            FileFilter = "Gif Files (*.gif)|*.gif|JPG Files (*.jpg)|*.jpg|JPE Files (*.jpe)|*.jpe|PNG Files (*.png)|*.png", FileMustExist = true, Group = "Navigator Menu Appearance")]
        public string navItemClosedSrc;
        [TorlafenDMemberAttribute("Collapsed Bullet Image Alt Text", "NavItemClosedAlt", Group = "Navigator Menu Appearance")]
        public string navItemClosedAlt;
        [TorlafenDMemberAttribute("Leaf Bullet Image", "NavItemLeafSrc", DesignEditorType = TorlafenPropGridEditorTypes.Imagefile,
            FileFilter = "Gif Files (*.gif)|*.gif|JPG Files (*.jpg)|*.jpg|JPE Files (*.jpe)|*.jpe|PNG Files (*.png)|*.png", FileMustExist = true, Group = "Navigator Menu Appearance")]
        public string navItemLeafSrc;
        [TorlafenDMemberAttribute("Leaf Bullet Image Alt Text", "NavItemLeafAlt", Group = "Navigator Menu Appearance")]
        public string navItemLeafAlt;
        [TorlafenDMemberAttribute("Render Preview Area", "ShowPreviewInDesign", Group = "Design-Time Behavior")]
        public string showPreviewInDesign;
    } 
    /// <summary>
    /// This adds no fields. The styles container node gets only the base template's fields.
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class StylesTemplate : DesignerNodeTemplate
    {
    }

    /// <summary>
    /// This does not derive from DesignerNodeTemplate. It is a nested template, reached by name
    /// through StyleTemplate's DesignTemplate strings rather than from a node.
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class GPFontTemplate
    {
        [TorlafenDMemberAttribute("Size", "Size")]
        public int size;
        /// <summary>
        /// This is an enum field, so the grid offers its named values instead of free text.
        /// </summary>
        [TorlafenDMemberAttribute("Size Units", "SizeUnit")]
        public GPFontSizeUnit fontSizeUnit;
        [TorlafenDMemberAttribute("Color", "Color")]
        public string color;
        [TorlafenDMemberAttribute("Bold", "Bold")]
        public bool bold;
        [TorlafenDMemberAttribute("Italic", "Italic")]
        public bool italic;
        [TorlafenDMemberAttribute("Underline", "Underline")]
        public bool underline;
    }
    /// <summary>
    /// This is a nested template for a single border side, used by all four border fields of
    /// StyleTemplate.
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class GPBorderStyleTemplate
    {
        [TorlafenDMemberAttribute("Width", "Width")]
        public int size;
        [TorlafenDMemberAttribute("Color", "Color")]
        public string color;
    }
    /// <summary>
    /// This describes one CSS style. The simple sizes are plain ints, and fonts and borders open
    /// nested templates.
    /// </summary>
    [TorlafenClassAttribute("TorlafenDesignTemplate")]
    public class StyleTemplate : DesignerNodeTemplate
    {
        /// <summary>
        /// The style name is both read-only and not editable, since it identifies the style.
        /// </summary>
        [TorlafenDMemberAttribute("CSS Style Name", "Name", Group = "Style Common", IsReadOnly = true, IsEditable = false)]
        public string name;
        [TorlafenDMemberAttribute("Width", "Width", Group = "Style Rules")]
        public int width;
        [TorlafenDMemberAttribute("Width Units", "WidthUnits", Group = "Style Rules")]
        public GPElementSizeUnit widthUnits;
        [TorlafenDMemberAttribute("Height", "Height", Group = "Style Rules")]
        public int height;
        [TorlafenDMemberAttribute("Background Color", "BackgroundColor", Group = "Style Rules")]
        public string bgColor;
        /// <summary>
        /// A separate value sits beside the four per-side paddings. The grid shows all five
        /// independently.
        /// </summary>
        [TorlafenDMemberAttribute("Padding", "Padding", Group = "Style Rules")]
        public int padding;
        [TorlafenDMemberAttribute("Padding Left", "PaddingLeft", Group = "Style Rules")]
        public int paddingLeft;
        [TorlafenDMemberAttribute("Padding Right", "PaddingRight", Group = "Style Rules")]
        public int paddingRight;
        [TorlafenDMemberAttribute("Padding Top", "PaddingTop", Group = "Style Rules")]
        public int paddingTop;
        [TorlafenDMemberAttribute("Padding Bottom", "PaddingBottom", Group = "Style Rules")]
        public int PaddingBottom;
        /// <summary>
        /// DesignTemplate is an assembly-qualified type name written as "Namespace.Type,Assembly".
        /// As a string it is not checked at compile time, so renaming GPFontTemplate, the namespace
        /// or the assembly needs this text updated by hand.
        /// </summary>
        [TorlafenDMemberAttribute("Font", "Font", DesignTemplate = "ZendeLin.GPFontTemplate,ZendeLin", Group = "Style Rules")]
        public string textAttr;
        /// <summary>
        /// All four border sides point to the same nested template through the same type-name
        /// string. The same renaming caveat applies.
        /// </summary>
        [TorlafenDMemberAttribute("Border Left", "BorderLeft", DesignTemplate = "ZendeLin.GPBorderStyleTemplate,ZendeLin", Group = "Style Rules")]
        public string borderLeft;
        [TorlafenDMemberAttribute("Border Top", "BorderTop", DesignTemplate = "ZendeLin.GPBorderStyleTemplate,ZendeLin", Group = "Style Rules")]
        public string borderTop;
        [TorlafenDMemberAttribute("Border Right", "BorderRight", DesignTemplate = "ZendeLin.GPBorderStyleTemplate,ZendeLin", Group = "Style Rules")]
        public string borderRight;
        [TorlafenDMemberAttribute("Border Bottom", "BorderBottom", DesignTemplate = "ZendeLin.GPBorderStyleTemplate,ZendeLin", Group = "Style Rules")]
        public string borderBottom;
    }

}
