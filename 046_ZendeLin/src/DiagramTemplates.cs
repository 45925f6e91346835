/*
 * Declarative design templates: each public field, tagged with AlfaDMember, declares one grid
 * member with its label, member name and optional group, editor type, converter flag or nested
 * template, the last referred to by type name. The types hold no logic. The object template's
 * background, opacity, pen and Data members are inherited by the polygon, node-base and text-box
 * templates, each of which adds its own brush, text or box members. The rectangle template derives
 * from the node base and adds nothing.
 */
using QuanoLix;
using AlfaCore;

namespace ZendeLin
{
    #region Templates
    #region Helpers
    /// <summary>
    /// Position and size as doubles. Each field is exposed under the member name given as the
    /// second argument.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaDRectTemplate
    {
        [AlfaDMember("X", "X")] 
        public double x;
        [AlfaDMember("Y", "Y")]
        public double y;
        [AlfaDMember("Width", "Width")]
        public double width;
        [AlfaDMember("Height", "Height")]
        public double Height;
    }
    #endregion

    #region DiagramTemplate
    /// <summary>
    /// Members shared by every template derived from this one.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaDiagramObjectTemplate
    {
        [AlfaDMember("Background Color", "BackColor")]
        public string backColor;

        [AlfaDMember("Opacity", "Opacity")]
        public string opacity;

        /// <summary>
        /// DesignTemplate names the nested template by assembly-qualified type name, so the pen
        /// attributes expand into their own members.
        /// </summary>
        [AlfaDMember("Pen Attributes", "PenAttr", DesignTemplate = "ZendeLin.AlfaDPenAttributesTemplate,ZendeLin")]
        public string penAttr;

        [AlfaDMember("Title Position", "Data", HasConverter = true)]
        public string data;
    }
    #endregion
    #region Polygon Template
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaDiagramPolygonTemplate : AlfaDiagramObjectTemplate
    {
        [AlfaDMember("Background Brush Type", "BackBrushType")]
        public int backBrushType;

        [AlfaDMember("Background Brush Def", "BackBrushDef", DesignTemplate = "ZendeLin.AlfaDBackBrushTemplate,ZendeLin")]
        public string backBrushDef;
    }
    #endregion

    #region Diagram Node Base Template
    /// <summary>
    /// Adds text, shadow, box-style and brush members on top of the shared object members.
    /// BoxRounded and BoxDoubleBorder apply to box-shaped nodes.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaDiagramNodeBaseTemplate : AlfaDiagramObjectTemplate
    {
        [AlfaDMember("Text Attributes", "TextAttr", DesignTemplate = "ZendeLin.AlfaDesignDTextAttributesTemplate,ZendeLin")]
        public string textAttr;

        [AlfaDMember("Shadow", "Shadow")]
        public string shadow;

        [AlfaDMember("Text", "OriginalContent", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string content;

        [AlfaDMember("Rounded Box", "BoxRounded")]
        public bool rounded;

        [AlfaDMember("Double Border", "BoxDoubleBorder")]
        public bool doubleBorder;

        [AlfaDMember("Background Brush Type", "BackBrushType")]
        public int backBrushType;

        [AlfaDMember("Background Brush Def", "BackBrushDef", DesignTemplate = "ZendeLin.AlfaDBackBrushTemplate,ZendeLin")]
        public string backBrushDef;
    }
    #endregion

    #region Diagram Text Box Template
    /// <summary>
    /// Text boxes get the text, shadow and brush members, but no box-style members.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaDiagramTextBoxTemplate : AlfaDiagramObjectTemplate
    {
        [AlfaDMember("Text Attributes", "TextAttr", DesignTemplate = "ZendeLin.AlfaDesignDTextAttributesTemplate,ZendeLin")]
        public string textAttr;

        [AlfaDMember("Shadow", "Shadow")]
        public string shadow;

        [AlfaDMember("Text", "OriginalContent", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string content;

        [AlfaDMember("Backgroundv Brush Type", "BackBrushType")]
        public int backBrushType;

        [AlfaDMember("Background Brush Def", "BackBrushDef", DesignTemplate = "ZendeLin.AlfaDBackBrushTemplate,ZendeLin")]
        public string backBrushDef;
    }
    #endregion
    #region Diagram Rectangle Template
    /// <summary>
    /// Adds no members, so it exposes exactly the node-base members.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaDiagramRectangleTemplate : AlfaDiagramNodeBaseTemplate
    {
    }
    #endregion
    #endregion
}
