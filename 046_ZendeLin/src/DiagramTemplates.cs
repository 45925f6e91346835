using QuanoLix;
using TorlafenCore;

namespace ZendeLin
{
    #region Templates
    #region Helpers
    /// <summary>
    /// Template that exposes a rectangle as X, Y, Width and Height.
    /// </summary>
    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenDRectTemplate
    {
        [TorlafenDMember("X", "X")] 
        public double x;
        [TorlafenDMember("Y", "Y")]
        public double y;
        [TorlafenDMember("Width", "Width")]
        public double width;
        [TorlafenDMember("Height", "Height")]
        public double Height;
    }
    #endregion

    #region DiagramTemplate
    /// <summary>
    /// Base template shared by the diagram object templates. Its Data member is hidden by every
    /// descriptor that looks it up.
    /// </summary>
    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenDiagramObjectTemplate
    {
        [TorlafenDMember("Background Color", "BackColor")]
        public string backColor;

        [TorlafenDMember("Opacity", "Opacity")]
        public string opacity;

        [TorlafenDMember("Pen Attributes", "PenAttr", DesignTemplate = "ZendeLin.TorlafenDPenAttributesTemplate,ZendeLin")]
        public string penAttr;

        /// <summary>
        /// Data is labelled Title Position and uses a converter. The descriptors hide it, and pools
        /// offer their title position through the TitlePosition member instead.
        /// </summary>
        [TorlafenDMember("Title Position", "Data", HasConverter = true)]
        public string data;
    }
    #endregion
    #region Polygon Template
    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenDiagramPolygonTemplate : TorlafenDiagramObjectTemplate
    {
        [TorlafenDMember("Background Brush Type", "BackBrushType")]
        public int backBrushType;

        [TorlafenDMember("Background Brush Def", "BackBrushDef", DesignTemplate = "ZendeLin.TorlafenDBackBrushTemplate,ZendeLin")]
        public string backBrushDef;
    }
    #endregion

    #region Diagram Node Base Template
    /// <summary>
    /// Node template. Its BoxRounded member is the one the rectangle and polygon descriptors hide
    /// for shapes that cannot use it.
    /// </summary>
    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenDiagramNodeBaseTemplate : TorlafenDiagramObjectTemplate
    {
        [TorlafenDMember("Text Attributes", "TextAttr", DesignTemplate = "ZendeLin.TorlafenDesignDTextAttributesTemplate,ZendeLin")]
        public string textAttr;

        [TorlafenDMember("Shadow", "Shadow")]
        public string shadow;

        [TorlafenDMember("Text", "OriginalContent", DesignEditorType = TorlafenPropGridEditorTypes.TextMultyLine)]
        public string content;

        [TorlafenDMember("Rounded Box", "BoxRounded")]
        public bool rounded;

        [TorlafenDMember("Double Border", "BoxDoubleBorder")]
        public bool doubleBorder;

        [TorlafenDMember("Background Brush Type", "BackBrushType")]
        public int backBrushType;

        [TorlafenDMember("Background Brush Def", "BackBrushDef", DesignTemplate = "ZendeLin.TorlafenDBackBrushTemplate,ZendeLin")]
        public string backBrushDef;
    }
    #endregion

    #region Diagram Text Box Template
    /// <summary>
    /// Text box template; the same members as the node template except for the rounded-box and
    /// double-border options.
    /// </summary>
    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenDiagramTextBoxTemplate : TorlafenDiagramObjectTemplate
    {
        [TorlafenDMember("Text Attributes", "TextAttr", DesignTemplate = "ZendeLin.TorlafenDesignDTextAttributesTemplate,ZendeLin")]
        public string textAttr;

        [TorlafenDMember("Shadow", "Shadow")]
        public string shadow;

        [TorlafenDMember("Text", "OriginalContent", DesignEditorType = TorlafenPropGridEditorTypes.TextMultyLine)]
        public string content;

        [TorlafenDMember("Backgroundv Brush Type", "BackBrushType")]
        public int backBrushType;

        [TorlafenDMember("Background Brush Def", "BackBrushDef", DesignTemplate = "ZendeLin.TorlafenDBackBrushTemplate,ZendeLin")]
        public string backBrushDef;
    }
    #endregion
    #region Diagram Rectangle Template
    /// <summary>
    /// Adds nothing to the node template; kept as its own class so rectangles have a template name
    /// of their own.
    /// </summary>
    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenDiagramRectangleTemplate : TorlafenDiagramNodeBaseTemplate
    {
    }
    #endregion
    #endregion
}
