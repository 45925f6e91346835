/*
 * Lists the elements of a platform by name and attaches new elements dropped onto that list. Both
 * handlers read the current elements through MasterPlatformManager.GetPlatformElements and record
 * any exception in ErrorState.
 */
using System;
using System.Linq;

using AlfaCore;
using PrideRen;
using QuanoLix;
using ObdaLix;

namespace ITPlanSolution
{
  [AlfaClassAttribute("PresentationObjectHandler")]
  public class MPL_ElementsDataSet : AlfaExecutable
  {
    public MPL_ElementsDataSet() : base() { }

    [AlfaMethodAttribute("PresentationObjectHandler", PrideRen.AlfaMethodName.OnGetData)]
    public void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        AlfaRefArray refs = MasterPlatformManager.GetPlatformElements(Cntx, anObject.BaseReference);
        // Name serves as both the only column and the sort key.
        AlfaDataSet ds = Cntx.GetDataSet(refs, "Name", "Name");
        anObject.DataSet = ds;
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
        AlfaRefArray refs = MasterPlatformManager.GetPlatformElements(Cntx, anObject.BaseReference);
        // Replaces the element list with the ComponentCategory values of those elements, so the
        // check below compares the incoming reference against categories already in use.
        refs = Cntx.GetDataSet(refs, "ComponentCategory", "").GetColumnRefArray("ComponentCategory");
        if (refs.Contains(aSrcRef))
        {
       // The duplicate is reported and nothing is attached.
       anObject.ErrorState.SetError("Category already exists");
        return;
        }
        MasterPlatformManager.AttachPlatformElement(Cntx, anObject.BaseReference, aSrcRef, anInfo.Instance);
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.None);
      }
    }
  }
}
