namespace ITPlanSolution;

using System;
using System.Drawing;

using AlfaCore;
using QuanoLix;

/// <summary>
/// Summary description for CustomGalleryReportTemplate.
/// </summary>
[AlfaClass("AlfaDesignTemplate")]
public class CustomGalleryReportTemplate
{
  // Query Defition  /////////////////////////

  /// <summary>
  /// Query
  /// </summary>
  [AlfaDMember("Briritor Query", "AQLQuery", Group = "Query", IsEditable = true,
    DesignEditorType = AlfaPropGridEditorTypes.AQLEditor,
    Description = "Define an Briritor query for a report of the Type Query using the Briritor Query Builder.")]
  public string sql;

  /// <summary>
  /// NativeQuery
  /// </summary>
  [AlfaDMember("Native SQL", "NativeQuery", Group = "Query", IsEditable = true,
    DesignEditorType = AlfaPropGridEditorTypes.SQLEditor,
    Description = "Define a native SQL query for a report of the Type NativeSQL using a text editor.")]
  public string nativeSql;

  /// <summary>
  /// Sql as Text
  /// </summary>
  [AlfaDMember("Query as Text", "Query", Group = "Query", IsEditable = true,
    DesignEditorType = AlfaPropGridEditorTypes.SQLEditor,
    Description = "Define a query for a report using a text editor.")]
  public string sqlAsText;
  
  ///////////////////////////// Common Diagram Settings //////////////////////////////

  /// <summary>
  /// Diagram background color
  /// </summary>
  [AlfaDMember("Report Background Color", "AreaBackColor", Group = "Common")]
  public Color AreaBackColor;


  /// Report diagram margin  ///
  [AlfaDMember("Area Margin", "AreaMargin", Group = "Common")]
  public int AreaMargin;


  /// Diagram rows number 
  [AlfaDMember("Rows", "Rows", Group = "Common")]
  public int Rows;


  /// Diagram node width 
  [AlfaDMember("Node Width", "NodeWidth", Group = "Common")]
  public int nodeWidth;


  /// Diagram node height 
  [AlfaDMember("Node Height", "NodeHeight", Group = "Common")]
  public int nodeHeight;

  /// Diagram node radius 
  [AlfaDMember("Node Radius", "NodeRadius", Group = "Common")]
  public int Radius;


  /// Diagram node vertical space 
  [AlfaDMember("Vertical Space Between Nodes", "NodeSpaceVert", Group = "Common")]
  public int spaceVert;


  /// Diagram node horizontal space 
  [AlfaDMember("Horizontal Space Between Nodes", "NodeSpaceHorz", Group = "Common")]
  public int spaceHorz;


  /// Diagram node background color
  [AlfaDMember("Node Background Color", "NodeBackColor", Group = "Common", 
    Description = "If transparent color is selected class setings define the background color.")]
  public Color nodeBackColor;

  /// Diagram node text color
  [AlfaDMember("Node Text Color", "NodeTextColor", Group = "Common", 
    Description = "If transparent color is selected, the class settings will determine the text color.")]
  public Color nodeTextColor;


  /// Diagram node border color
  [AlfaDMember("Node Border Color", "NodeBorderColor", Group = "Common")]
  public Color nodeBorderColor;


  /// Diagram show node icon
  [AlfaDMember("Show Class Icon", "ShowClassIcon", Group = "Common", 
    Description = "If set to true class settings define the icon.")]
  public bool ShowClassIcon;


  /// Draw shadow behind the nodes
  [AlfaDMember("Shadow", "Shadow", Group = "Common")]
  public bool Shadow;


  /////////////////////////////////// Diagram data definition /////////////////////////////


  ///Column number with images or url address
  [AlfaDMember("Image Column", "ImageColumn", Group = "Data")]
  public int ImageColumn;


  ///Column number with stereotypes or url address
  [AlfaDMember("Stereotype Column", "StereotypeColumn", Group = "Data")]
  public int StereotypeColumn;


  ///Column number with background color
  [AlfaDMember("Node Background Color Column", "BackColorColumn", Group = "Data")]
  public int BackColorColumn;


  ///Column number with text color
  [AlfaDMember("Node Text Color Column", "ForeColorColumn", Group = "Data")]
  public int ForeColorColumn;


  ///Column number with border color
  [AlfaDMember("Node Border Color Column", "BorderColorColumn", Group = "Data")]
  public int BorderColorColumn;

  ///Column number to be displayed in the first field of the node
  [AlfaDMember("Column1", "Column1", Group = "Data")]
  public int Column1;


  ///Column number to be displayed in the second field of the node
  [AlfaDMember("Column2", "Column2", Group = "Data")]
  public int Column2;


  ///Column number to be displayed in the third field of the node
  [AlfaDMember("Column3", "Column3", Group = "Data")]
  public int Column3;


  ///Column number to be displayed in the fourth field of the node
  [AlfaDMember("Column4", "Column4", Group = "Data")]
  public int Column4;

  ///Column number to define the View the node belongs to
  [AlfaDMember("View Column", "ViewColumn", Group = "Data")]
  public int ViewColumn;

  ///Column number to be displayed in the legend view
  [AlfaDMember("Legend Caption Column", "LegendColumn", Group = "Data")]
  public int LegendColumn;
}
