namespace ITPlanSolution;

using System.ComponentModel;

using AlfaCore;
using QuanoLix;
using QuanoLix.Cryptography;
using PrideRen;

/// <summary>
/// Summary description for CustomGalleryReportDescriptor.
/// </summary>
public class CustomGalleryReportDescriptor : AlfaObjDescriptor
{
  /// <summary>
  /// The template type name selects which attributed members appear in the grid.
  /// </summary>
  public CustomGalleryReportDescriptor(IAlfaPropertyGrid aGrid, GalleryDiagramDef anObject)
      : base(aGrid, anObject, "Report Description", "ITPlanSolution.CustomGalleryReportTemplate,ITPlan")
  {
    // show the query fields according to the current query
    this.EnableFields();
  }

  /// <summary>
  /// change the object when the member is changed in the grid
  /// </summary>
  public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
  {
    bool result = false;

    // check sql query if Query is changed
    string name = md.Name;

    if (name == "AQLQuery" || name == "NativeQuery" || name == "Query")
    {
      // query as text check
      if (name == "Query")
      {
        // Only AQL text is validated here; native SQL is passed through unchecked.
        if (AlfaSqlParser.IsAQL((string)aVal))
          AlfaSql.CheckSql(this.ms, (string)aVal, false);
      }

      // The base change must be applied before EnableFields, which reads the query back from the
      // object.
      result = base.ChangeMember(md, aVal);

      // show the query fields according to the changed query
      this.EnableFields();
    }
    else
      result = base.ChangeMember(md, aVal);
    return result;
  }


  ///////////////////////////// Enable Fields According To The Query //////////////////////////////
  private void EnableFields()
  {
    AlfaMemberDescriptor mdAQL = FindMember("AQLQuery");
    AlfaMemberDescriptor mdNative = FindMember("NativeQuery");
    string query = ((GalleryDiagramDef)baseObject).Query;
    // An empty query shows both the builder and native editors so either can be chosen; once text
    // exists, only the one matching its dialect stays visible.
    if (query != "")
    {
      ((AlfaObjPropDescriptor)mdAQL).Visible = AlfaSqlParser.IsAQL(query);
      ((AlfaObjPropDescriptor)mdNative).Visible = !((AlfaObjPropDescriptor)mdAQL).Visible;
    }
    else
    {
      ((AlfaObjPropDescriptor)mdAQL).Visible = true;
      ((AlfaObjPropDescriptor)mdNative).Visible = true;
    }
  }
}
