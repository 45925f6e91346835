/*
 * Test handler that, before a view is shown, redirects it to the Application view for the last
 * application in name order.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("ViewHandler")]
  public class _TestViewHandler : AlfaExecutable
  {
    public _TestViewHandler()
    {
    }
    

    [AlfaMethod("ViewHandler","OnBeforeShow")]
    public virtual void OnBeforeShow(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        AlfaSql sql = new AlfaSql("Application", "Name", "Name");
        AlfaDataSet dset = Cntx.GetDataSet(sql);
        // An empty result makes the index -1 and throws, which is then reported through the error
        // state.
        AlfaReference appRef = dset[dset.Count-1].Reference;

        anInfo.Instance =Cntx.GetInstance( appRef);
        anInfo.View = "Application";
      }
       catch (Exception anException)
       {
         anObject.ErrorState.Set(anException, AppError.Error);
       }
      }


    }

  [AlfaClass("ViewHandler")]
  public class _ViewHandler : AlfaExecutable
  {
    public _ViewHandler()
    {
    }
  }
}
