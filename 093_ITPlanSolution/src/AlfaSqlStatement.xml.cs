/*
 * Declares the property-grid template for a SQL statement. Each attributed public field becomes a
 * grid row with a caption, a bound member name and a group, and the three query fields also carry
 * an editor type and description text. AlfaSqlStatementDescriptor passes this class's name to its
 * base.
 */
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
  [AlfaClassAttribute("AlfaDesignTemplate")]
  public class AlfaSqlStatementTemplate
  {
    [AlfaDMemberAttribute("Name", "Name", Group="Common")]
    public string name;

    [AlfaDMemberAttribute("Is Active", "IsActive", Group="Common")]
    public bool bActive;

    [AlfaDMemberAttribute("Background Color", "BackColor", Group="Common")]
    public int BackColor;

    [AlfaDMemberAttribute("Foreground Color", "ForeColor", Group="Common")]
    public int ForeColor;

    /// <summary>
    /// All three query rows bind to the member named Text, each through a different editor.
    /// </summary>
    [AlfaDMemberAttribute("Briritor Query", "Text", IsEditable=true, DesignEditorType=AlfaPropGridEditorTypes.AQLEditor, Description="Define an Briritor query for a report of the Type Query using the Briritor Query Builder.")]
    public string sql;

    [AlfaDMemberAttribute("Native SQL", "Text", IsEditable=true, DesignEditorType=AlfaPropGridEditorTypes.TextEditor, Description="Define a native SQL query for a report of the Type NativeSQL using a text editor.")]
    public string nativeSql;

    [AlfaDMemberAttribute("Query as Text", "Text", IsEditable=true, DesignEditorType=AlfaPropGridEditorTypes.TextEditor, Description="Define a query for a report using a text editor.")]
    public string sqlAsText;
  }
}
