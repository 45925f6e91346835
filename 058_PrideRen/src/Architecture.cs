/*
 * Declares two contracts. The first is a disposable presentation object linked to a parent and an
 * activator, carrying an id, data culture, view mode and references, and handling several kinds of
 * event. The second is a panel that can be rescanned, save run-time settings and react to being
 * shown.
 */
using System;
using QuanoLix;
using System.Collections.Generic;

namespace PrideRen
{

public interface IPresentationObject : IDisposable
{
  string Id { get; set; }
  IPresentationObject Activator { get; }
  /// <summary>
  /// The setter is internal, so only code in the same assembly can assign it through this
  /// interface.
  /// </summary>
  AlfaActionInfo ActivatorAction { get; internal set; }
  IPresentationObject Parent { get; set; }
  /// <summary>
  /// This and GetChildObjects fill an array the caller passes in rather than returning one;
  /// TraverseChildObjects returns the children as a sequence instead.
  /// </summary>
  void GetParentObjects(PresentationObjectArray anArray);
  void GetChildObjects(PresentationObjectArray anArray);
  IEnumerable<IPresentationObject> TraverseChildObjects();
  bool IsEqual(object anObj);
  void SetId(string anId);
  void RescanObject();
  string WriteId(string aStr, int level);
  AlfaGlobalVars Globals { get; }
  void PreprocessEvent(PresentationEvent e);
  void ExecuteEvent(PresentationEvent e);
  AlfaReference BaseReference { get; }
  AlfaReference ContextReference { get;}
  int DataCulture { get; set; }
  void SetDataCulture(int aCultureID);
  AppViewMode ViewMode { get; set; }
  bool RestoreSettings { get; set; }
  void ExecuteNavigationEvent(PresentationEvent e);
  void ExecuteTreeEvent(PresentationEvent e);
  void ExecuteAfterEditEvent(PresentationEvent e, bool bRes);
  bool IsIncludedView { get; set; }
  bool IsSecondaryView { get; set; }
  AutoSuggestList GetSuggestor(PresentationEvent ev);
}

public interface IPresentationPanel
{
  void Rescan();
  void SaveRunTimeSettings();
  void OnShow();
}

}
