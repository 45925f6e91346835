/*
 * Shows the elements of a platform as a grid, with layers as rows and tiers as columns, and lets
 * the user place or move elements between cells. OnGetData reads the layers and tiers of the
 * owner's PlatformTemplate, orders them, and keeps the ordered references in the two fields.
 * OnDuplicateInstance and OnMoveItem map a target row or column back to a layer or tier through
 * those fields, so they depend on OnGetData having run on the same instance. Row 0 and column 0
 * hold headers, which OnCanDropItem keeps free of drops.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;

using AlfaCore;
using PrideRen;
using QuanoLix;
using ObdaLix;

namespace ITPlanSolution
{
  [AlfaClassAttribute("PresentationObjectHandler")]
  public class MPL_Matrix : AlfaExecutable
  {
    /// <summary>
    /// Layer references in display order: entry i belongs to matrix row i + 1. Every OnGetData call
    /// reassigns this field.
    /// </summary>
    AlfaRefArray layerRefs = new AlfaRefArray();
    /// <summary>
    /// Tier references in display order: entry i belongs to matrix column i + 1.
    /// </summary>
    AlfaRefArray tierRefs = new AlfaRefArray();

    public MPL_Matrix()
      : base()
    {
    }

    #region User Methods

    [AlfaMethodAttribute("PresentationObjectHandler", PrideRen.AlfaMethodName.OnGetData)]
    public void OnGetData(AlfaMatrix anObject)
    {
      try
      {
        AlfaReference owner = anObject.BaseReference;
        AlfaReference platformTempRef = Cntx.GetRefValue(owner, "PlatformTemplate");
        layerRefs = Cntx.GetRefArrayValue(platformTempRef, "Layers");
        tierRefs = Cntx.GetRefArrayValue(platformTempRef, "Tiers");
        bool tierSorted = Cntx.GetBoolValue(platformTempRef, "TierSortOrder");
        bool layerSorted = Cntx.GetBoolValue(platformTempRef, "LayerSortOrder");

        AlfaRefArray refs = MasterPlatformManager.GetPlatformElements(Cntx, owner);
        AlfaDataSet ds = Cntx.GetDataSet(refs, "Name,Layer,Tier,ComponentCategory", "");

        // Size is width by height, so there are tiers plus one header column and layers plus one
        // header row; for example, 2 tiers and 3 layers give a 3 by 4 grid.
        anObject.MatrixSize = new Size(tierRefs.Count + 1, layerRefs.Count + 1);
        anObject.CreateItem(0, 0, owner).Picture = Cntx.ModelSource.GetInstanceIcon(anObject.BaseReference, "");

        AlfaDataSet lds = Cntx.GetDataSet(layerRefs, "Position,Name,Icon", "Position");
        AlfaDataSet tds = Cntx.GetDataSet(tierRefs, "Position,Name,Icon", "Position");

        tds.Sort(tierSorted);
        lds.Sort(layerSorted);
        // After sorting, the fields are rebuilt from the sorted rows, so an index into them
        // matches the header order drawn below.
        layerRefs = lds.GetRowsReferences();
        tierRefs = tds.GetRowsReferences();

        for (int i = 0; i < lds.Count; i++)
        {
          // empty space at 0 position is not allowed
          anObject.CreateItem(i + 1, 0, lds.GetRefImage(i, "Name", " ")).Picture = lds.GetString(i, "Icon");
        }

        for (int i = 0; i < tds.Count; i++)
        {
          // empty space at 0 position is not allowed
          anObject.CreateItem(0, i + 1, tds.GetRefImage(i, "Name", " ")).Picture = tds.GetString(i, "Icon");
        }

        for (int i = 0; i < ds.Count; i++)
        {
          AlfaReference layerRef = ds.GetReference(i, "Layer");
          AlfaReference tierRef = ds.GetReference(i, "Tier");
          // An element whose layer or tier is not in the template gets index -1 and is not drawn.
          int layIndex = layerRefs.IndexOf(layerRef);
          int ltIndex = tierRefs.IndexOf(tierRef);

          if (layIndex >= 0 && ltIndex >= 0)
          {
            // For example, layer index 1 and tier index 0 place the element at row 2, column 1.
            AlfaMatrixItem item = anObject.CreateItem(layIndex + 1, ltIndex + 1, new AlfaRefImage(ds[i].Reference, ds.GetString(i, "Name")));
            item.CanDrag = true;
            item.Categories.Add("CANDRAG");
          }
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.None);
      }
    }

    [AlfaMethodAttribute("PresentationObjectHandler", PrideRen.AlfaMethodName.OnCanDropItem)]
    public void OnCanDropItem(AlfaMatrix anObject, AlfaActionInfo anInfo)
    {
      try
      {
        if (anInfo.Row == 0 || anInfo.Column == 0)
        {
          anObject.ErrorState.SetError("The operation is not allowed.");
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.None);
      }
    }

    /// <summary>
    /// Event called when an object is going to be duplicated into this.
    /// </summary>
    /// <param name="anObject">Presentation object already instantiated.</param>
    /// <param name="anInfo">Action call information.</param>
    /// <param name="aSrcRef">Reference of the object to be added.</param>
    [AlfaMethodAttribute("PresentationObjectHandler", PrideRen.AlfaMethodName.OnDuplicateInstance)]
    public void OnDuplicateInstance(PrideRen.AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo, QuanoLix.AlfaReference aSrcRef)
    {
      try
      {
        // Only body cells are accepted: with 3 layers and 2 tiers, Row must be 1 to 3 and Column 1
        // to 2. Anything else throws, and the message ends up in ErrorState.
        if (anInfo.Row >= 1 && anInfo.Row - 1 < layerRefs.Count && anInfo.Column >= 1 && anInfo.Column - 1 < tierRefs.Count)
        {
          MasterPlatformManager.AttachPlatformElement(Cntx, anObject.BaseReference, aSrcRef, anInfo.Instance);
          // The element gets the layer of the target row and the tier of the target column.
          Cntx.AddRelation(anInfo.Reference, "Layer", layerRefs[anInfo.Row - 1]);
          Cntx.AddRelation(anInfo.Reference, "Tier", tierRefs[anInfo.Column - 1]);
        }
        else
        {
          throw new AlfaSolutionException(SolTr.Translate("Select the cell in which you want to place the component."));
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.None);
      }
    }

    /// <summary>
    /// Event called when an item is going to be moved within this control.
    /// </summary>
    /// <param name="anObject">Presentation object associated with the control.</param>
    /// <param name="anInfo">Action call information.</param>
    [AlfaMethodAttribute("PresentationObjectHandler", PrideRen.AlfaMethodName.OnMoveItem)]
    public void OnMoveItem(AlfaMatrix anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // The cast throws if Argument is not an AlfaActionDropInfo, and that exception is caught
        // below.
        AlfaActionDropInfo dropInfo = (AlfaActionDropInfo)anInfo.Argument;
        // A drop onto a header or outside the grid changes nothing and reports no error.
        if (dropInfo.Row >= 1 && dropInfo.Row - 1 < layerRefs.Count && dropInfo.Column >= 1 && dropInfo.Column - 1 < tierRefs.Count)
        {
          AlfaReference newColValue = tierRefs[dropInfo.Column - 1];
          AlfaReference newRowValue = layerRefs[dropInfo.Row - 1];
          Cntx.AddRelation(anInfo.Reference, "Tier", newColValue);
          Cntx.AddRelation(anInfo.Reference, "Layer", newRowValue);
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.None);
      }
    }
    #endregion
  }
}
