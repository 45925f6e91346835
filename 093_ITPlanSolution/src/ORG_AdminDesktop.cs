/*
 * Shows an administration matrix with one column per organization linked to an OrgaUnitDesktop
 * instance, and lets the user move architecture elements between those organizations. OnGetData
 * makes sure a desktop instance exists and records its reference in desktopRef. It also rebuilds
 * the organizations list, placing each organization in row 0 of its column and its elements for
 * the chosen ArchitectureDimension in row 2. OnMoveItem, OnGetSelector and the MoveAll action read
 * that list, and OnAddInstance and OnDetachInstance change the links on desktopRef, so each of
 * them depends on a prior OnGetData.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Drawing;

namespace ITPlanSolution
{
  /// <summary>
  /// Presentation object handler for Organization - Administration desktop
  /// </summary>
  [AlfaClass("PresentationObjectHandler")]
  public class ORG_AdminDesktop : AlfaExecutable
  {
    /// <summary>
    /// Reference of the desktop instance, taken from the first data row in OnGetData; it stays
    /// Empty until then. Adding and detaching organizations both act on it.
    /// </summary>
    private AlfaReference desktopRef = AlfaReference.Empty;
    /// <summary>
    /// Organizations added as matrix columns, in the order OnGetData created them. OnMoveItem looks
    /// up entries here by column number, and OnGetSelector lists them.
    /// </summary>
    private AlfaRefImageArray organizations = new AlfaRefImageArray();

    /// <summary>
    /// Constructor
    /// </summary>
    public ORG_AdminDesktop()
    {
    }

    /// <summary>
    /// Handler for method OnGetData.
    /// </summary>
    /// <param name="anObject">The instance of the presentation object</param>
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaMatrix anObject)
    {
      try
      {
        // The list is rebuilt on every refresh so that it follows the columns created below.
        organizations.Clear();
        AlfaSql sqlObj = new AlfaSql("OrgaUnitDesktop", "OrgaUnit.REFSTR,OrgaUnit.Name", "OrgaUnit.Name");
        // The left join yields one row per linked organization, or a single row with an empty
        // organization when the desktop has none linked.
        sqlObj.Join = "LEFTJOIN OrgaUnit ON OrgaUnitDesktop.OrgaUnits = OrgaUnit.REFSTR";
        AlfaDataSet dsOrgas = base.Cntx.GetDataSet(sqlObj);
        if (dsOrgas.Count == 0)
        {
          // There is no Organization desktop instance, create one
          base.Cntx.StartTransaction();
          // No desktop instance exists yet, so one is created in its own transaction and the query
          // is run again. bRes becomes true only if the creation returns, and the finally block
          // passes it to EndTransaction.
          bool bRes = false;
          try
          {
            base.Cntx.CreateInstance("OrgaUnitDesktop");
            bRes = true;
          }
          finally
          {
            base.Cntx.EndTransaction(bRes);
          }
          dsOrgas = base.Cntx.GetDataSet(sqlObj);
        }
        if (dsOrgas.Count == 0)
        {
          return;
        }
        // The reference of the first row is used as the desktop.
        desktopRef = dsOrgas[0].Reference;
        // Returns when the organization column yields no references, which leaves the matrix
        // without items.
        if (dsOrgas.GetColumnRefArray("OrgaUnit.REFSTR").Count == 0)
        {
          return;
        }
        AlfaMatrixItem item = null;
        string archDimension = base.Cntx.GetStrValue(anObject.ContextReference, "ArchitectureDimension");
        // The width is the number of data rows and the height is 3. Organizations go in row 0 and
        // their elements in row 2, with column i taken from data row i.
        anObject.MatrixSize = new Size(dsOrgas.Count, 3);
        Hashtable ht = new Hashtable();
        for (int i = 0; i < dsOrgas.Count; i++)
        {
          AlfaReference orgrRef = dsOrgas.GetReference(i, "OrgaUnit.REFSTR");
          if (!orgrRef.IsEmpty)
          {
            string orgName = dsOrgas.GetString(i, "OrgaUnit.Name");
            AlfaRefImage orgaRef = new AlfaRefImage(orgrRef, orgName);
            this.organizations.Add(orgaRef);
            item = anObject.CreateItem(0, i, orgaRef);
            item.Category = "TopOrganization";
            // Without an architecture dimension, only the organization headers are shown.
            if (archDimension == "")
            {
              continue;
            }
            AlfaDataSet objOfOrga = OrgaUnitManager.GetOrgaUnitDesktopElements(base.Cntx, orgrRef, archDimension);
            if (AlfaDataSet.IsNullOrEmpty(objOfOrga))
            {
              continue;
            }
            for (int j = 0; j < objOfOrga.Count; j++)
            {
              orgaRef = objOfOrga.GetRefImage(j, "Name", "");
              item = anObject.CreateItem(2, i, orgaRef);
              // Only element items are draggable, which matches OnMoveItem accepting moves from
              // row 2 only.
              item.CanDrag = true;
              if (objOfOrga.GetColIndex("Icon")!=-1)
              {
                item.Picture = objOfOrga.GetString(j, "Icon");
              }
              
              // Class settings are cached per class id for this refresh. The lookup is decided by
              // ContainsKey rather than by a null check, so a class without settings is also
              // looked up only once.
              AlfaClassSettings cls = (AlfaClassSettings)ht[objOfOrga[j].Reference.ClassId];
              if (!ht.ContainsKey(objOfOrga[j].Reference.ClassId))
              {
                string className = base.Cntx.GetClassName(objOfOrga[j].Reference);
                cls = base.Cntx.ModelSource.Solution.GetClassSettings(className, false);
                ht.Add(objOfOrga[j].Reference.ClassId, cls);
              }
              if (cls != null && cls.BackColor != System.Drawing.Color.Empty)
              {
                item.BColor = cls.BackColor;
              }
              // A picture from the class settings replaces any value taken from the Icon column.
              if (cls != null && cls.Picture != "")
              {
                item.Picture = cls.Picture;
              }
            }
          }
        }
      }
      catch (Exception exc)
      {
        anObject.ErrorState.Set(exc, AppError.Error);
      }
    }

    /// <summary>
    /// Handler for method OnExecuteAction.
    /// </summary>
    /// <param name="anObject">The instance of the presentation object</param>
    /// <param name="anInfo">The OnExecuteAction info</param>
    
    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
    public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
    }

    /// <summary>
    /// Handler for method OnMoveItem.
    /// </summary>
    /// <param name="anObject">instance of the presentation object</param>
    /// <param name="anInfo">move info class</param>
    [AlfaMethod("PresentationObjectHandler", "OnMoveItem")]
    public virtual void OnMoveItem(AlfaMatrix anObject, AlfaActionInfo anInfo)
    {
      try
      {
        AlfaActionDropInfo dropInfo = (AlfaActionDropInfo)anInfo.Argument;
        // Only row 2 items may move, and only to a different column. Anything else throws a
        // translated error, which the catch below reports through the error state.
        if (anInfo.Row != 2 || dropInfo.Column == anInfo.Column)
        {
          throw new AlfaSolutionException(SolTr.Translate("Invalid operation."));
        }
        int srcColumn = anInfo.Column;
        int dstColumn = dropInfo.Column;
        AlfaReference objRef = anInfo.Reference;
        // Source and destination columns are mapped to organizations through the list built in
        // OnGetData.
        AlfaReference srcOrgRef = organizations[srcColumn].Reference;
        AlfaReference dstOrgRef = organizations[dstColumn].Reference;
        string archDimension = base.Cntx.GetStrValue(anObject.ContextReference, "ArchitectureDimension");
        // Without an architecture dimension there is nothing to move.
        if (archDimension == "")
        {
          return;
        }
        OrgaUnitManager.MoveObject(base.Cntx, archDimension, srcOrgRef, dstOrgRef, objRef);
      }
      catch (Exception exc)
      {
        anObject.ErrorState.Set(exc, AppError.Error);
      }
    }

    /// <summary>
    /// Handler for method OnAddInstance.
    /// </summary>
    /// <param name="anObject">The instance of the presentation object</param>
    /// <param name="anInfo">The OnExecuteAction info</param>
    [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
    public void OnAddInstance(AlfaMatrix anObject, AlfaActionInfo anInfo)
    {
      try
      {
        switch (anInfo.Name)
        {          
          case "AddOrganizations":
            // Links the chosen organization to the desktop; it appears as a column when OnGetData
            // next runs.
            base.Cntx.AddRelation(desktopRef, "OrgaUnits", anInfo.Reference);
            break;
          case "MoveAll":
            // The selected item is the source organization, and the reference chosen in the
            // selector built by OnGetSelector is the target. AlfaReference.Empty is passed in
            // place of a single object to move.
            QuanoLix.AlfaReference srcOrgRef = anObject.SelectedItem.Reference;
            QuanoLix.AlfaReference dstOrgRef = anInfo.Reference;
            string archDimension = base.Cntx.GetStrValue(anObject.ContextReference, "ArchitectureDimension");
            OrgaUnitManager.MoveObject(base.Cntx, archDimension, srcOrgRef, dstOrgRef, AlfaReference.Empty);
            break;
        }
      }
      catch (Exception exc)
      {
        anObject.ErrorState.Set(exc, AppError.Error);
      }
    }

    /// <summary>
    /// Handler for method OnDetachInstance.
    /// </summary>
    /// <param name="anObject">The instance of the presentation object</param>
    /// <param name="anInfo">The OnExecuteAction info</param>
    [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
    public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Unlinks the organization from the desktop. The organizations list stays as it is until
        // OnGetData runs again.
        base.Cntx.RemoveRelation(this.desktopRef, "OrgaUnits", anInfo.Reference);
      }
      catch (Exception exc)
      {
        anObject.ErrorState.Set(exc, AppError.Error);
      }
    }

    /// <summary>
    /// Handler for method OnGetSelector.
    /// </summary>
    /// <param name="anObject">The instance of the presentation object</param>
    /// <param name="anInfo">The OnExecuteAction info</param>
    [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
    public void OnGetSelector(AlfaMatrix anObject, AlfaActionInfo anInfo)
    {
      try
      {
        if (anInfo.Name == "MoveAll")
        {
          // Initialize the dataset
          AlfaDataSet ds = base.Cntx.CreateDataSet();
          ds.AddColumn("Name", AlfaValueType.String, false);

          for (int i = 0; i < this.organizations.Count; i++)
          {
            // The organization given by anInfo.Reference is left out, so it cannot be picked as
            // the target.
            if (!this.organizations[i].Reference.Equals(anInfo.Reference))
            {
              ds.AddEmptyRow();
              // Each row's reference is set to its organization, so a chosen row identifies that
              // organization and not just its name.
              ds[ds.Count - 1].Reference = this.organizations[i].Reference;
              ds.PutValue(ds.Count - 1, "Name", this.organizations[i].Image);
            }
          }
          anInfo.SelectorInfo.DataSet = ds;
          anInfo.SelectorInfo.Caption = SolTr.Translate("Select the organization that you want to move the selected objects to.");
          anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
        }
      }
      catch (Exception exc)
      {
        anObject.ErrorState.Set(exc, AppError.Error);
      }
    }
  }
}
