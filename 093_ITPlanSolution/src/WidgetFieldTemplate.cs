/*
 * Declares the design-time template for editing one widget field. Each member pairs a display
 * label with a property name that matches a WidgetFieldDef property: content type, caption,
 * numeric format, decimals and style.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
  [AlfaClass("AlfaDesignTemplate")]
  public class WidgetFieldTemplate : ReportQueryBaseTemplate
  {
    /// <summary>
    /// Places the numeric format and decimals members under the same group label.
    /// </summary>
    private const string QueryGroupName = "Query";

    [AlfaDMember("Content Type", "ContentType", IsEditable = true)]
    public int contentType;

    [AlfaDMember("Numeric Format", "FormatType", Group = QueryGroupName, IsEditable = true)]
    public int formatType;

    [AlfaDMember("Decimals", "Decimals", Group = QueryGroupName)]
    public int decimals;
    
    [AlfaDMember("Caption", "StaticTextContent")]
    public int staticText;

    [AlfaDMember("Style", "DesignTimeFieldStyle",
                                                    DesignTemplate = "ZendeLin.ControlStyleTemplate,ZendeLin")]
    public int style;
  }
}
