/*
 * Defines a design-template class whose four integer arrow settings are described to the design
 * surface through member attributes, and an internal report context that keeps the context given
 * at construction and exposes a presentation object and two references for callers to set
 * afterwards.
 */
namespace ITPlanSolution;

[AlfaCore.AlfaClass("AlfaDesignTemplate")]
public class NodeArcReportArcArrowDefTemplate
{
    [QuanoLix.AlfaDMember("Arrow Style Column", "ShapeColumn", Description = "Name of column that contains the arrow style value.")]
    public int ShapeColumn;

    [QuanoLix.AlfaDMember("Arrow Size Column", "SizeColumn", Description = "Name of column that contains the arrow size value.")]
    public int SizeColumn;

    /// <summary>
    /// Unlike the other three fields, this one is flagged as having a converter and as not
    /// editable.
    /// </summary>
    [QuanoLix.AlfaDMember("Default Arrow Style", "DefaultArrowStyle", HasConverter = true, IsEditable = false, Description = "Default arrow style")]
    public int DefaultArrowStyle;

    [QuanoLix.AlfaDMember("Default Arrow Size", "DefaultArrowSize", Description = "Default arrow size")]
    public int DefaultArrowSize;
}

internal class NodeArcReportContext(AlfaCore.IAlfaContext aContext) : IReportContext
{
    private readonly AlfaCore.IAlfaContext _context = aContext;

    /// <summary>
    /// These properties are not set by the constructor, so they stay null until a caller assigns
    /// them.
    /// </summary>
    public PrideRen.AlfaPresentationObject PresentationObject { get; set; }
    public QuanoLix.AlfaReference BaseReference { get; set; }
    public QuanoLix.AlfaReference ContextReference { get; set; }
}
