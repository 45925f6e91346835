/*
 * Declares the design templates that list which fields a property grid offers for each kind of
 * designer node. Each class is marked with AlfaClassAttribute("AlfaDesignTemplate"), and each
 * public field carries an AlfaDMemberAttribute giving a caption and a property name, plus optional
 * group, editor type, file filter and editability settings. No code here reads or writes the
 * fields, so only their metadata and declared types carry meaning. StyleTemplate reaches
 * GPFontTemplate and GPBorderStyleTemplate only through DesignTemplate strings; the other classes
 * extend DesignerNodeTemplate, AppLinkTemplate or LinkTemplate.
 */
using AlfaCore;
using QuanoLix;
using System.Xml.Serialization;

namespace ZendeLin
{
    /// <summary>
    /// All eleven members share the "Welcome Panel Details" group; the three image sources use the
    /// open-file editor with the same image filter.
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class WelcomePaneTemplate : DesignerNodeTemplate 
    {
        [AlfaDMemberAttribute("Welcome Name Text", "Name", Group = "Welcome Panel Details")]
        public string name;
        [AlfaDMemberAttribute("Welcome Description", "Description", Group = "Welcome Panel Details")]
        public string description;
        [AlfaDMemberAttribute("Welcome Description Tooltip", "Tooltip", Group = "Welcome Panel Details")]
        public string tooltip;
        [AlfaDMemberAttribute("Welcome Description Text Alignment", "DescriptionAlign", Group = "Welcome Panel Details")]
        public string descriptionAlign;
        /// <summary>
        /// The filter string alternates a description with a pattern, split by |, which gives four
        /// entries: GIF, JPG, JPE and PNG.
        /// </summary>
        [AlfaDMemberAttribute("Welcome Name Picture", "NamePictureSrc", DesignEditorType = AlfaPropGridEditorTypes.OpenFileDialog,
         FileFilter = "Gif Files (*.gif)|*.gif|JPG Files (*.jpg)|*.jpg|JPE Files (*.jpe)|*.jpe|PNG Files (*.png)|*.png", FileMustExist = true, Group = "Welcome Panel Details")]        
        public string namePictureSrc;
        [AlfaDMemberAttribute("Welcome Name Picture Alt", "NamePictureAlt", Group = "Welcome Panel Details")]
        public string namePictureAlt;
        [AlfaDMemberAttribute("Logo", "LogoSrc", DesignEditorType = AlfaPropGridEditorTypes.OpenFileDialog, FileFilter = "Gif Files (*.gif)|*.gif|JPG Files (*.jpg)|*.jpg|JPE Files (*.jpe)|*.jpe|PNG Files (*.png)|*.png",
             FileMustExist = true, Group = "Welcome Panel Details")]
        public string logoSrc;
        [AlfaDMemberAttribute("Logo URL", "LogoUrl", Group = "Welcome Panel Details")]
        public string logoUrl;
        [AlfaDMemberAttribute("Logo Image Alt Text", "LogoAlt", Group = "Welcome Panel Details")]
        public string logoAlt;
        [AlfaDMemberAttribute("Welcome Description Background Image", "DescrBackgroundImage", DesignEditorType = AlfaPropGridEditorTypes.OpenFileDialog, 
            FileFilter = "Gif Files (*.gif)|*.gif|JPG Files (*.jpg)|*.jpg|JPE Files (*.jpe)|*.jpe|PNG Files (*.png)|*.png", FileMustExist = true, Group = "Welcome Panel Details")]
        public string descrBackgroundImage;
        [AlfaDMemberAttribute("Repeat Background Image", "DescrBackgroundImageRepeat", Group = "Welcome Panel Details")]
        public bool bDescrBackgroundImageRepeat;
    }
    /// <summary>
    /// Adds search-field options on top of the members inherited from AppLinkTemplate.
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class SearchTemplate : AppLinkTemplate 
    {
        [AlfaDMemberAttribute("Visible", "Visible", Group = "Search Field Details")]
        public bool bVisible;
        [AlfaDMemberAttribute("Auto-Fill", "UseLookAhead", Description = "Show auto-fill matches in drop-down field when typing in search pattern.", Group = "Search Field Details")]
        public bool bUseLookAhead;
        /// <summary>
        /// The whole column list is kept in one string. For example, "0,2" names the first and
        /// third result columns, because the numbers are zero-based. Nothing in this template
        /// parses or checks the string.
        /// </summary>
        [AlfaDMemberAttribute("Auto-Fill Drop-Down Columns", "LookAheadColumsStr", Description = "Comma-separated zero-based column numbers will be displayed for the result data in the drop-down menu via the auto-fill functionality.", Group = "Search Field Details")]
        public string lookAheadColumsStr;
        
    } 
    /// <summary>
    /// Declares no members, so it has exactly the AppLinkTemplate fields under a separate template
    /// type.
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class NavigatorAppLinkTemplate : AppLinkTemplate
    {

    }
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class NavigatorItemTemplate : LinkTemplate
    {
        [AlfaDMemberAttribute("Topic Page Header", "TopicPageHeader", Group = "Topic Page Details")]
        public string topicPageHeader;        
        [AlfaDMemberAttribute("Topic Page Text", "TopicPageText", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Group = "Topic Page Details")]
        public string topicPageText;
        /// <summary>
        /// Sub-items and topics pair CollectionEditor with IsEditable = false, the same pairing
        /// NavigatorTemplate uses for Items, so changes to one should be mirrored in the others.
        /// </summary>
        [AlfaDMemberAttribute("Sub-Items", "Items", IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, Group = "Navigator Item Details")]
        public string items;
        [AlfaDMemberAttribute("Topics", "Topics", IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, Group = "Navigator Item Details")]
        public string topics;

    } 


    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class NavigatorTemplate : DesignerNodeTemplate
    {
        [AlfaDMemberAttribute("Items", "Items", IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, Group = "Navigator Details")]
        public string items;
        [AlfaDMemberAttribute("Not Shown", "NotShown", Group = "Navigator Details")]
        public bool bNotShown;    
    } 
    /// <summary>
    /// Shared base of StartPageTemplate and StartViewTemplate, so Name and the automated assistant
    /// URL are declared once for both. None of its members sets a Group.
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class StartPageBaseTemplate : DesignerNodeTemplate
    {        
        [AlfaDMemberAttribute("Name", "Name")]
        public string name;
        [AlfaDMemberAttribute("Automated Assistant URL", "AutomatedHelpIndex")]
        public string automatedHelpIndex;
    } 
    /// <summary>
    /// The property names here, GPAssemblyName and GPAssemblyClass, differ from the field names.
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class StartPageTemplate : StartPageBaseTemplate
    {
        [AlfaDMemberAttribute("Assembly Name", "GPAssemblyName")]
        public string assemblyName;
        [AlfaDMemberAttribute("Assembly Class", "GPAssemblyClass")]
        public string assemblyClass;
    } 
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class StartViewTemplate : StartPageBaseTemplate
    {        
        [AlfaDMemberAttribute("Caption", "Caption")]
        public string caption;
        [AlfaDMemberAttribute("Fixed Width", "FixedWidth")]
        public string fixedWidth;
    } 
    /// <summary>
    /// Project-wide layout and navigator settings, split into five groups; Name and DefaultLanguage
    /// have no group.
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class ProjectTemplate : DesignerNodeTemplate
    {
        [AlfaDMemberAttribute("Name", "Name")]        
        public string name;
        [AlfaDMemberAttribute("Default Language", "DefaultLanguage", IsReadOnly=true)]
        public int defaultLanguage;
        [AlfaDMemberAttribute("Topic Page Header Alignment", "TopicPageHeaderAlign", Group = "Topics Pages Layout")]
        public string topicPageHeaderAlign;
        /// <summary>
        /// The field name topicPageTextAlignAlign differs from its property name
        /// TopicPageTextAlign, so a search by one will not find the other.
        /// </summary>
        [AlfaDMemberAttribute("Topic Page Text Alignment", "TopicPageTextAlign", Group = "Topics Pages Layout")]
        public string topicPageTextAlignAlign;
        [AlfaDMemberAttribute("Topic Header Alignment", "TopicHeaderAlign", Group = "Topics Layout")]        
        public string topicHeaderAlign;
        [AlfaDMemberAttribute("Topic Picture Vertical Alignment", "TopicPictureAlign", Group = "Topics Layout")]        
        public string topicPictureAlign;
        /// <summary>
        /// Typed as string, as is showPreviewInDesign, whereas drawGridInExpantion and
        /// bClickOnTextExpand are bool; any code that sets these two must supply text.
        /// </summary>
        [AlfaDMemberAttribute("Center Topic Cell Content", "CenterTopicCellContent", Group = "Topics Layout")]
        public string bCenterTopicCellContent;
        [AlfaDMemberAttribute("Draw Grid in Expansion", "DrawGridInExpantion", Group = "Navigator Menu Appearance")]
        public bool drawGridInExpantion;
        [AlfaDMemberAttribute("Click Text to Expand", "ClickOnTextExpand", Group = "Navigator Menu Behavior")]
        public bool bClickOnTextExpand;
        /// <summary>
        /// Each of the three bullet images (expanded, collapsed, leaf) pairs a file-picker source
        /// with an alt-text string.
        /// </summary>
        [AlfaDMemberAttribute("Expanded Bullet Image", "NavItemOpenedSrc", DesignEditorType = AlfaPropGridEditorTypes.OpenFileDialog,
            FileFilter = "Gif Files (*.gif)|*.gif|JPG Files (*.jpg)|*.jpg|JPE Files (*.jpe)|*.jpe|PNG Files (*.png)|*.png", FileMustExist = true, Group = "Navigator Menu Appearance")]
        public string navItemOpenedSrc;
        [AlfaDMemberAttribute("Expanded Bullet Image Alt Text", "NavItemOpenedAlt", Group = "Navigator Menu Appearance")]
        public string navItemOpenedAlt;
        [AlfaDMemberAttribute("Collapsed Bullet Image", "NavItemClosedSrc", DesignEditorType = AlfaPropGridEditorTypes.OpenFileDialog,
            FileFilter = "Gif Files (*.gif)|*.gif|JPG Files (*.jpg)|*.jpg|JPE Files (*.jpe)|*.jpe|PNG Files (*.png)|*.png", FileMustExist = true, Group = "Navigator Menu Appearance")]
        public string navItemClosedSrc;
        [AlfaDMemberAttribute("Collapsed Bullet Image Alt Text", "NavItemClosedAlt", Group = "Navigator Menu Appearance")]
        public string navItemClosedAlt;
        [AlfaDMemberAttribute("Leaf Bullet Image", "NavItemLeafSrc", DesignEditorType = AlfaPropGridEditorTypes.OpenFileDialog,
            FileFilter = "Gif Files (*.gif)|*.gif|JPG Files (*.jpg)|*.jpg|JPE Files (*.jpe)|*.jpe|PNG Files (*.png)|*.png", FileMustExist = true, Group = "Navigator Menu Appearance")]
        public string navItemLeafSrc;
        [AlfaDMemberAttribute("Leaf Bullet Image Alt Text", "NavItemLeafAlt", Group = "Navigator Menu Appearance")]
        public string navItemLeafAlt;
        [AlfaDMemberAttribute("Render Preview Area", "ShowPreviewInDesign", Group = "Design-Time Behavior")]
        public string showPreviewInDesign;
    } 
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class StylesTemplate : DesignerNodeTemplate
    {
    }

    /// <summary>
    /// Does not derive from DesignerNodeTemplate. StyleTemplate refers to it only by the string
    /// "ZendeLin.GPFontTemplate,ZendeLin", which the compiler does not check, so renaming this
    /// class, its namespace or its assembly means updating that string too.
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class GPFontTemplate
    {
        [AlfaDMemberAttribute("Size", "Size")]
        public int size;
        [AlfaDMemberAttribute("Size Units", "SizeUnit")]
        public GPFontSizeUnit fontSizeUnit;
        [AlfaDMemberAttribute("Color", "Color")]
        public string color;
        [AlfaDMemberAttribute("Bold", "Bold")]
        public bool bold;
        [AlfaDMemberAttribute("Italic", "Italic")]
        public bool italic;
        [AlfaDMemberAttribute("Underline", "Underline")]
        public bool underline;
    }
    /// <summary>
    /// Referenced by string in the same way from the four border members of StyleTemplate; the
    /// field size is exposed under the property name Width.
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class GPBorderStyleTemplate
    {
        [AlfaDMemberAttribute("Width", "Width")]
        public int size;
        [AlfaDMemberAttribute("Color", "Color")]
        public string color;
    }
    /// <summary>
    /// Rules for one style node; every member except the name sits in the Style Rules group, and
    /// font and borders point at nested templates through DesignTemplate.
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class StyleTemplate : DesignerNodeTemplate
    {
        /// <summary>
        /// The only member in this file that sets both IsReadOnly and IsEditable = false.
        /// </summary>
        [AlfaDMemberAttribute("CSS Style Name", "Name", Group = "Style Common", IsReadOnly = true, IsEditable = false)]
        public string name;
        [AlfaDMemberAttribute("Width", "Width", Group = "Style Rules")]
        public int width;
        /// <summary>
        /// Only width has a unit member; height and the paddings have no unit field in this
        /// template.
        /// </summary>
        [AlfaDMemberAttribute("Width Units", "WidthUnits", Group = "Style Rules")]
        public GPElementSizeUnit widthUnits;
        [AlfaDMemberAttribute("Height", "Height", Group = "Style Rules")]
        public int height;
        [AlfaDMemberAttribute("Background Color", "BackgroundColor", Group = "Style Rules")]
        public string bgColor;
        [AlfaDMemberAttribute("Padding", "Padding", Group = "Style Rules")]
        public int padding;
        [AlfaDMemberAttribute("Padding Left", "PaddingLeft", Group = "Style Rules")]
        public int paddingLeft;
        [AlfaDMemberAttribute("Padding Right", "PaddingRight", Group = "Style Rules")]
        public int paddingRight;
        [AlfaDMemberAttribute("Padding Top", "PaddingTop", Group = "Style Rules")]
        public int paddingTop;
        [AlfaDMemberAttribute("Padding Bottom", "PaddingBottom", Group = "Style Rules")]
        public int PaddingBottom;
        /// <summary>
        /// The field name textAttr differs from its property name Font; DesignTemplate points it at
        /// GPFontTemplate.
        /// </summary>
        [AlfaDMemberAttribute("Font", "Font", DesignTemplate = "ZendeLin.GPFontTemplate,ZendeLin", Group = "Style Rules")]
        public string textAttr;
        /// <summary>
        /// All four border sides name GPBorderStyleTemplate, so a change to that class affects
        /// every side at once.
        /// </summary>
        [AlfaDMemberAttribute("Border Left", "BorderLeft", DesignTemplate = "ZendeLin.GPBorderStyleTemplate,ZendeLin", Group = "Style Rules")]
        public string borderLeft;
        [AlfaDMemberAttribute("Border Top", "BorderTop", DesignTemplate = "ZendeLin.GPBorderStyleTemplate,ZendeLin", Group = "Style Rules")]
        public string borderTop;
        [AlfaDMemberAttribute("Border Right", "BorderRight", DesignTemplate = "ZendeLin.GPBorderStyleTemplate,ZendeLin", Group = "Style Rules")]
        public string borderRight;
        [AlfaDMemberAttribute("Border Bottom", "BorderBottom", DesignTemplate = "ZendeLin.GPBorderStyleTemplate,ZendeLin", Group = "Style Rules")]
        public string borderBottom;
    }

}
