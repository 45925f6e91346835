/*
 * When a new instance is created in the relation dataset, a component stack is created from the
 * base object to that instance and the instance's object state is updated. Any exception is
 * recorded on the presentation object's error state.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class COM_Stacks : ObjectRelationDataSet
  {
    public COM_Stacks()
    {
    }

    [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
    public override void OnCreateInstance(AlfaPresentationObject anObject,
      AlfaActionInfo anInfo)
    {
      try
      {
        StackManager.CreateComponentStack(Cntx, anObject.BaseReference, anInfo.Reference);
        StackManager.UpdateObjectState(Cntx, anInfo.Reference);
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }
  }
}
