using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution;

/// <summary>
/// This class is responsible for viewing and editing parents of a project.
/// </summary>
[AlfaClass("PresentationObjectHandler")]
public class PRJ_Parent : AlfaExecutable
{
  /// <summary>
  /// Kept from OnGetData for OnGetSelector; it stays null until OnGetData has reached
  /// GetPreviousStereotypes.
  /// </summary>
  private ProjectStereotypeArray stereotypes;

  /// <summary> Constructor. </summary>
  public PRJ_Parent()
  {
  }

  /// <summary>
  /// This method returns data for the parent panel PRJ_Parent.
  /// </summary>
  /// <param name="anObject">Initiator.</param>
  [AlfaMethod("PresentationObjectHandler", "OnGetData")]
  public void OnGetData(AlfaPresentationDataSet anObject)
  {
    try
    {
      anObject.DataSet = null;

      // A panel without the AddParent button gets all its buttons disabled, but the current parent
      // is still shown.
      AlfaButton button = anObject.FindButtonByName("AddParent");

      if (button == null)
        anObject.EnableAllButtons(false);

      AlfaInstance nInst = Cntx.GetInstance(anObject.BaseReference);
      
      if (nInst == null)
        return;

      ProjectManager manager = new(Cntx);
      
      manager.Init();

      string strStereotype = Cntx.GetStrValue(nInst, "Stereotype");

      if(strStereotype == "")
        return;

      // Find all possible stereotypes:
      stereotypes = manager.GetPreviousStereotypes(strStereotype);

      // Null means this stereotype has no previous stereotypes, so no parent can be assigned.
      if (stereotypes == null)
      {
        anObject.EnableAllButtons(false);

        return;
      }

      // Find current project's stereotype:
      ProjectStereotype currentStereotype = manager.GetStereotype(strStereotype);
      
      if (currentStereotype == null)
      {
        anObject.EnableAllButtons(false);
        return;
      }

      // With more than one candidate stereotype the sub caption uses the plural caption.
      bool multiple = stereotypes.Count > 1;

      if (button != null)
      {
        button.Caption = string.Format(SolTr.Translate("Attach to {0}"),
          stereotypes.GetCaption());
        button.OperationCaption = button.Caption;
      }

      if (anObject.View != null)
      {
        anObject.View.SubCaption = string.Format(
          SolTr.Translate("Assign superior {0} for the selected {1}."),
          multiple ? stereotypes.GetCaptionPlural() : stereotypes.GetCaption(),
          Tr.TranslateMM(currentStereotype.Caption));
      }
      
      AlfaReference parent = Cntx.GetRefValue(nInst, "Parent");

      // An empty Parent is a valid state that leaves the panel with no rows.
      if (parent.IsEmpty)
        return;

      const string strShowProps = "Name,Stereotype";
      AlfaSelectSql sql = new("Project", parent, strShowProps);
      AlfaDataSet ds = Cntx.GetDataSet(sql);

      ds.Info = new AlfaDataSetInfo();
      ds.Info.CreateColInfo(Tr.Translate("Name"), ds.GetColIndex("Name"));
      ds.Info.CreateColInfo(Tr.Translate("Type"), ds.GetColIndex("Stereotype"));
      // The single parent is shown as one horizontal record.
      ds.TreeInfoType = DSTreeInfoType.RowId;
      
      anObject.DataSet = ds;
    }
    catch (Exception e)
    {
      anObject.ErrorState.Set(e);
    }
  }

  /// <summary>
  /// This method attaches the selected object to the project as its parent.
  /// </summary>
  /// <param name="anObject">The context object.</param>
  /// <param name="anInfo">Information about the action.</param>
  [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
  public void OnAddInstance(AlfaPresentationDataSet anObject,
    AlfaActionInfo anInfo)
  {
    try
    {
      // OnAddInstance handles the add instance event:
      // The project is anObject.BaseReference, and the selected parent is
      // anInfo.Reference

      Cntx.AddRelation(anObject.BaseReference, "Parent",
        anInfo.Reference);
    }
    catch (Exception e)
    {
      anObject.ErrorState.Set(e);
    }
  }

  /// <summary>
  /// This method handles the unlink event by detaching the selected parent
  /// from the project.
  /// </summary>
  /// <param name="anObject">The context object.</param>
  /// <param name="anInfo">Information about the action.</param>
  [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
  public void OnetachInstance(AlfaPresentationDataSet anObject,
    AlfaActionInfo anInfo)
  {
    try
    {
      // OnDetachInstance handles the detach instance event:
      // The project is anObject.BaseReference, and the parent is
      // anInfo.Reference

      Cntx.RemoveRelation(anObject.BaseReference, "Parent",
        anInfo.Reference);
    }
    catch (Exception e)
    {
      anObject.ErrorState.Set(e);
    }
  }
  
  /// <summary>
  /// This method overrides the standard add relation behaviour.
  /// </summary>
  /// <param name="anObject">The genitor object.</param>
  /// <param name="anInfo">Info about the action.</param>
  [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
  public void OnGetSelector(AlfaPresentationObject anObject,
    AlfaActionInfo anInfo)
  {
    try
    {
      // stereotypes is only set by OnGetData; when it is null the exception here is reported
      // through ErrorState.
      anInfo.SelectorInfo.Caption = string.Format(SolTr.Translate("Select {0}"),
        stereotypes.GetCaption());
      // The candidate stereotypes are passed as a quoted comma list to restrict the selector
      // query.
      anInfo.SelectorInfo.SqlParams.Add(":STEREOTYPE",
        stereotypes.ToCommaQoutedString());
    }
    catch (Exception e)
    {
      anObject.ErrorState.Set(e);
    }
  }
}
