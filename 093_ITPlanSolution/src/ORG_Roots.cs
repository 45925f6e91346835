/*
 * Fills the organization root list through the base handler, then limits the organization creation
 * button to the root stereotypes offered by an organization unit manager. The button is disabled
 * when no stereotype is available.
 */
using System;


using AlfaCore;
using QuanoLix;
using ZendeLin;
using PrideRen;
using ObdaLix;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class ORG_Roots : ObjectRelationDataSet
  {
    /// <summary>
    /// Created lazily on the first OnGetData call and reused by later calls on this handler
    /// instance.
    /// </summary>
    private OrgaUnitManager mngr;

    public ORG_Roots()
    {
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        // The base data is loaded first; button changes only run after it succeeds.
        base.OnGetData(anObject);

        if (mngr == null)
          mngr = new OrgaUnitManager(Cntx);

        // MODDERS TIP: remove this code if you already have your own manager to handle stereotypes
        if (mngr.HasStereotypes)
        {
          AlfaButton btn = anObject.FindButtonByName("CreateOranization");
          if (btn != null)
          {
            btn.Stereotypes.Set(mngr.GetRootStereotypeNames());
            // An empty stereotype list means nothing can be created, so the button is disabled.
            if (btn.Stereotypes.Count == 0)
              btn.Enabled = false;
            else
              btn.Enabled = true;
          }
        }
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }
  }
}
