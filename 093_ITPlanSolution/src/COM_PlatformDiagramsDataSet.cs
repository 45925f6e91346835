/*
 * Handles duplication and selection for a list of diagrams owned by a base object. Duplicating
 * copies a source diagram onto the new instance's reference and names it with a translated "Copy
 * of" prefix. It then links the copy to the base object, removes its invisible objects and saves
 * it. Selection builds a dataset of standard platform diagrams that belong to the standard
 * platforms listed under the base object's platform. Both handlers catch every exception and
 * record it on the presentation object's error state.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class COM_PlatformDiagramsDataSet : ObjectDiagramsDataSet
  {
    public COM_PlatformDiagramsDataSet()
    {
    }

    [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
    public override void OnDuplicateInstance(AlfaPresentationObject anObject,
      AlfaActionInfo anInfo, AlfaReference aSrcRef)
    {
      try
      {
        // The copy is held in memory; reassigning its Reference below makes the later save write
        // to the new instance, not to the source.
        AlfaDiagram srcDiagram = DiagramManager.GetDiagramCopy(Cntx, aSrcRef);
        AlfaReference destRef = anInfo.Instance.Reference;
        srcDiagram.Reference = destRef;
        string destName = srcDiagram.Name;
        // Example: a source diagram named "Network" becomes the translated "Copy of" followed by a
        // space and "Network".
        destName = SolTr.Translate("Copy of") + " " + destName;
        Cntx.PutValue(destRef, "NAME", destName);
        // The relation is written in both directions: the base object lists the copy under
        // Diagrams, and the copy points back through MASTEROBJECT.
        Cntx.AddRelation(anObject.BaseReference, "Diagrams", destRef);
        Cntx.AddRelation(destRef, "MASTEROBJECT", anObject.BaseReference);
        // eliminar objects que no son visibles en el pool de objectes del diagrama
        AlfaDiagramObjectArray deleteObjs = new(srcDiagram.Objects.Count);
        // Invisible objects are first gathered into a separate array and deleted afterwards, so
        // Objects is not changed while it is being indexed.
        for (int i = 0; i < srcDiagram.Objects.Count; i++)
        {
          AlfaDiagramObject diagramObj = srcDiagram.Objects[i];
          if (!diagramObj.Visible)
            deleteObjs.Add(diagramObj);
        }
        // Cascade removal is used while the undo manager is active; otherwise the items are
        // deleted directly.
        if (srcDiagram.UndoManager.IsActive)
          srcDiagram.RemoveItemsCascade(deleteObjs);
        else srcDiagram.DeleteItems(deleteObjs);

        // A diagram with no visible objects left is rejected before saving, and the error goes to
        // the catch block.
        if (srcDiagram.Objects.Count == 0) throw new AlfaSolutionException(SolTr.Translate("The diagram is empty."));
        Cntx.ModelSource.DiagramManager.SaveRuntimeDiagram(srcDiagram, Cntx.ModelSource);
        srcDiagram.Dispose();

      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
    public void OnGetSelector(AlfaPresentationObject anObject,
      AlfaActionInfo anInfo)
    {
      try
      {

        // The selector resolves a chain: base object, then its Platform, then that platform's
        // ConsistsOf list, then diagrams whose MASTEROBJECT is in that list. An empty link at any
        // step throws a translated message.
        AlfaReference standardPlatformRef = this.Cntx.GetRefValue(
          anObject.BaseReference, "Platform");
        if (standardPlatformRef.IsEmpty)
          throw new AlfaSolutionException(SolTr.Translate(
            "The platform for this application/component has not been defined."));
        AlfaRefArray includedStdPlatforms = Cntx.GetRefArrayValue(
          standardPlatformRef, "ConsistsOf");
        if (includedStdPlatforms.Count == 0)
          throw new AlfaSolutionException(SolTr.Translate(
            "The platform for this application/component has no included standard platforms defined."));
        // Selects the diagram name plus the platform's name and version, sorted by diagram name;
        // the join below supplies the platform columns.
        AlfaSql sql = new AlfaSql("StandardPlatformDiagram",
          "StandardPlatformDiagram.NAME,StandardPlatform.Name,StandardPlatform.Version",
          "StandardPlatformDiagram.NAME");
        sql.Join = "INNERJOIN StandardPlatform ON StandardPlatformDiagram.MASTEROBJECT = StandardPlatform.RefStr";
        // ContainsOR matches MASTEROBJECT against any reference in the list string.
        sql.Where = "StandardPlatformDiagram.MASTEROBJECT ContainsOR " + includedStdPlatforms.ToSqlString();
        AlfaDataSet ds = Cntx.GetDataSet(sql);
        if (ds.Count == 0)
          throw new AlfaSolutionException(SolTr.Translate(
            "No platform diagram has been defined for the included platforms."));
        // Name and version are merged into one column separated by a space, which leaves the two
        // columns 0 and 1 that receive captions below.
        ds.JoinColumns("StandardPlatform.Name,StandardPlatform.Version",
          "StandardPlatform.Name", " ");
        AlfaDataSetInfo dsInfo = new AlfaDataSetInfo();
        ds.Info = dsInfo;
        dsInfo.CreateColInfo(SolTr.Translate("Diagram Name"), 0);
        dsInfo.CreateColInfo(SolTr.Translate("Standard Platform"), 1);
        // The selector is a dataset selector that accepts only StandardPlatformDiagram rows.
        anInfo.SelectorInfo.DataSet = ds;
        anInfo.SelectorInfo.SelectableClasses.Add("StandardPlatformDiagram");
        anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
        anInfo.SelectorInfo.Caption = SolTr.Translate("Select Standard Platform Diagram");
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }
  }
}
