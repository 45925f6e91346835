/*
 * Shows the third-party service data-security view and enables the "CreateNew" button only while
 * some use cases still have no security info defined. The execute-action handler is empty and
 * virtual.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass(AlfaPresentationObjectHandler.SClassName)]
  public class CONF_ThirdPartyDataSecurityWarningsDataset: AlfaExecutable
  {
    public CONF_ThirdPartyDataSecurityWarningsDataset() { }

    [AlfaMethod(AlfaPresentationObjectHandler.SClassName, AlfaPresentationObjectHandler.MOnGetData)]
    public void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        AlfaButton createButton = anObject.FindButtonByName("CreateNew");

        var undefinedUseCases = ThirdPartyServiceDataSecurityInfo.GetUndefinedUseCases(Cntx.ModelSource);
        // A count of zero disables creation, since every use case is already covered.
        createButton.Enabled = undefinedUseCases.Count > 0;

        anObject.DataSet = ThirdPartyServiceDataSecurityInfo.CreateDatasetForView(Cntx.ModelSource);
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod(AlfaPresentationObjectHandler.SClassName, AlfaPresentationObjectHandler.MOnExecuteAction)]
    public virtual void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
    }
  }
}
