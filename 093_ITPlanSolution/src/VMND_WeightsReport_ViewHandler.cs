/*
 * Creates a value manager when the view opens and uses it to build the stereotype list from the
 * "Stereotype" value stored in the view's context.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
   [AlfaClass("ViewHandler")]
   public class VMND_WeightsReport_ViewHandler : AlfaExecutable
   {

      private ValueManager vm;

      public VMND_WeightsReport_ViewHandler() : base()
      {
      }

      [AlfaMethod("ViewHandler", "OnEnterView")]
      public void OnEnterView(IAlfaView aView)
      {
         try
         {
            // OnGetStereotypes depends on this manager, so the view must be entered before that
            // control is filled.
            vm = SolutionFactory.CreateValueManager(Cntx);
         }
         catch (Exception ex)
         {
            aView.ErrorState.Set(ex, AppError.Error);
         }
      }

      [AlfaMethod("ViewHandler", "OnGetControlData")]
      public void OnGetStereotypes(IAlfaView aView, IAlfaControl aCtrl)
      {
         try
         {

            string lStereotype = Cntx.GetStrValue(aView.ContextReference, "Stereotype");
            // DataSet
            aCtrl.DataSet = vm.CreateStereotypeDataSet(lStereotype);

         }
         catch (Exception ex)
         {
            aView.ErrorState.Set(ex, AppError.Error);
         }

      }

   }
}
