/*
 * Reads, when an editor view opens, the attribute definition that the edited object's AttrDef
 * field points to, and copies its name, type, multiple-values flag, text range and reference range
 * into fields.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;
using System.Diagnostics.CodeAnalysis;

namespace ITPlanSolution
{
   [AlfaClass("EditorHandler")]
   public class ATTRV_EditorHandler : AlfaExecutable
   {
      AlfaReference attrDefRef = AlfaReference.Empty;
      String attrName = "";
      string attrType = "";
      string textRange = "";
      bool bMultipleValues;
      AlfaRefArray objRangeRefs = new AlfaRefArray();

      public ATTRV_EditorHandler()
      {
      }

      [AlfaMethod("EditorHandler", "OnEnterView")]
      public void OnEnterView(IAlfaView aView)
      {
         try
         {
            attrDefRef = Cntx.GetRefValue(aView.BaseReference, "AttrDef");
            // An empty AttrDef reference, or an instance lookup that returns null, leaves every
            // field at its initial value: empty strings, false and an empty reference array.
            if (!attrDefRef.IsEmpty)
            {
               AlfaInstance attrDefInst = Cntx.GetInstance(attrDefRef);

               if (attrDefInst != null)
               {
                  attrName = Cntx.GetStrValue(attrDefInst, "Name");
                  attrType = Cntx.GetStrValue(attrDefInst, "Type");
                  bMultipleValues = Cntx.GetBoolValue(attrDefInst, "MultipleValues");
                  textRange = Cntx.GetStrValue(attrDefInst, "Range");
                  objRangeRefs = Cntx.GetRefArrayValue(attrDefInst, "RefRange");
               }
            }
         }
         catch (System.Exception err)
         {
            // Failures are recorded on the view's error state rather than thrown to the caller.
            aView.ErrorState.Set(err, AppError.Error);
         }
      }

      [AlfaMethod("EditorHandler", "OnExitView")]
      public virtual void OnExitView(IAlfaView aView, bool bRes)
      {
      }
   }
}
