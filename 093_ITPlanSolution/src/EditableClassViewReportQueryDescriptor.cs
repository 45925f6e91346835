/*
 * Shows an editable class view report's query in a property grid and writes accepted edits back to
 * the report. The base descriptor edits a new ReportQueryDef seeded from the report's Query.
 * ChangeMember copies changes made through any of the three query editors back to the report and
 * sets IsQueryChangedDesignTime.
 */
#nullable enable
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution;

namespace ITPlanSolution;

public class EditableClassViewReportQueryDescriptor : ReportQueryBaseDescriptor
{
  private readonly EditableClassViewReportDef _reportDef;

  public EditableClassViewReportQueryDescriptor(EditableClassViewReportDef aReportDef, IAlfaPropertyGrid aGrid)
    : base(aGrid, new ReportQueryDef() { Query = aReportDef.Query })
  {
    _reportDef = aReportDef;
    NameVisible = false;
  }

  public override bool ChangeMember(AlfaMemberDescriptor md, object? aVal)
  {
    var changed = base.ChangeMember(md, aVal);
    if (changed)
    {
      if (md.Name == "Query" || md.Name == "NativeSqlEditor" || md.Name == "AQLEditor")
      {
        var newQueryDef = (string)aVal!;
        // Comparing with the report's current query keeps the design-time flag unset when an edit
        // leaves the text unchanged.
        if (newQueryDef != _reportDef.Query)
        {
          _reportDef.IsQueryChangedDesignTime = true;
          _reportDef.Query = newQueryDef;
        }
      }
    }
    return changed;
  }

}
