/*
 * Bundles one editable class view's editing state so it can be shared between steps.
 * StoreInGlobalData places the instance in a presentation object's Globals under STORAGETAG.
 */
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution;

#nullable enable
public class EditableClassView_EditData
{
  public const string STORAGETAG = "EditableClassView_EditData";
  public AlfaDataSet ObjectsToEdit { get; set; } = null!;
  public EditableClassViewReportDef ReportDef { get; set; } = null!;
  public List<AlfaQueryProperty> IncludedProperties { get; set; }  = null!;
  public AlfaReference ContextRef { get; set; } = null!;
  public AlfaReference BaseRef { get; set; } = null!;
  
  public object? SavedParametersMappingContext { get; set; }

  public enum SetAllModeType
  {
    Properties,
    Roles,
    Indicators,
  }
  /// <summary>
  /// Chooses which of the three kinds a Set All interaction acts on; it starts as Properties, the
  /// enum's first value.
  /// </summary>
  public SetAllModeType SetAllMode { get; set; }

  public void StoreInGlobalData(IPresentationObject po)
  {
    po.Globals[STORAGETAG] = this;
  }
}
