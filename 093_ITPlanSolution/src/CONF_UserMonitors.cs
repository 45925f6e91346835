/*
 * Uses the user monitors view with the person taken from the view's "edtOwner" context field,
 * falling back to AlfaReference.Empty when that field is unset.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass(AlfaPresentationObjectHandler.SClassName)]
  public class CONF_UserMonitors : USER_Monitors
  {
    public CONF_UserMonitors() : base() { }

    protected override AlfaReference GetPersonRef(AlfaPresentationDataSet anObject)
    {
      AlfaReference personRef = anObject.View.GetCntxRefValue("edtOwner");
      if (personRef == null)
        return AlfaReference.Empty;
      return personRef;
    }
  }
}
