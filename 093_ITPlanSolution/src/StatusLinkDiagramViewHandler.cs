/*
 * When a view opens on an object whose class descends from USERPROJECT and the view allows both
 * reading and editing, it checks the object's MASTEROBJECT reference and switches the view to
 * read-only if the master cannot be edited. Any exception is recorded on the view's error state
 * instead of propagating.
 */
using System;
using AlfaCore;
using PrideRen;
using QuanoLix;

namespace ITPlanSolution
{
   /// <summary>
   /// AlfaScript-name: StatusLinkDiagramViewHandler
   /// </summary>
   [AlfaClass("ViewHandler")]
   public class StatusLinkDiagramViewHandler : AnyStaticDiagramViewHandler
   {
      public StatusLinkDiagramViewHandler() : base()
      {
      }

      [AlfaMethod("ViewHandler", "OnEnterView")]
      public override void OnEnterView(IAlfaView aView)
      {
         try
         {
            AlfaClass lClass;

            lClass = Cntx.FindClassById(aView.BaseReference.ClassId);
            if (lClass != null && lClass.HasParent("USERPROJECT"))
            {
               if (((AlfaView)aView).ViewMode == AppViewMode.Both)
               {
                  AlfaReference lMasterRef;
                  lMasterRef = Cntx.GetRefValue(aView.BaseReference, "MASTEROBJECT");
                  // An empty MASTEROBJECT means there is no master to check, so the view mode
                  // stays unchanged.
                  if (!lMasterRef.IsEmpty)
                  {
                     AlfaInstanceAccessor ia;

                     ia = new AlfaInstanceAccessor(Cntx.ModelSource);
                     // The edit rights of the master object, not of the viewed object itself,
                     // decide whether the view stays editable.
                     if (!ia.CanEditInstance(lMasterRef))
                     {
                        ((AlfaView)aView).ViewMode = AppViewMode.ReadOnly;
                     }
                     
                  }
               }

            }

         }
         catch (Exception ex)
         {
            aView.ErrorState.Set(ex, AppError.Error);
         }
         
      }

   }

}
