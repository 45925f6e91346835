/*
 * Edits a connection between two supports of a chain. OnEnterView stores the chain reference and a
 * BusinessModuleManager, which both control-data handlers need to list the chain's supports for
 * the From and To pickers. On a confirmed exit, the edit is flagged as an error if a
 * BAMChainConnection with the same From and To already exists.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace ITPlanSolution
{
   [AlfaClass("EditorHandler")]
   public class BAMC_ChainConnectionEditor : AlfaExecutable
   {
      private BusinessModuleManager bmm;
      private AlfaReference chainRef = AlfaReference.Empty;

      public BAMC_ChainConnectionEditor() { }

      [AlfaMethod("EditorHandler", "OnEnterView")]
      public void OnEnterView(IAlfaView aView)
      {
         try
         {
            bmm = new BusinessModuleManager(Cntx);
            chainRef = Cntx.GetRefValue(aView.BaseReference, "Chain");
         }
         catch (System.Exception err)
         {
            aView.ErrorState.Set(err, AppError.Error);
         }
      }

      [AlfaMethod("EditorHandler", "OnGetControlData")]
      public void OnGetFromSupports(IAlfaView aView, IAlfaControl aCtrl)
      {
         try
         {
            AlfaDataSet valueSet = bmm.GetChainSupports(chainRef);
            AlfaReference fromRef = Cntx.GetRefValue(aView.BaseReference, "From");
            // An empty first row is inserted ahead of the supports, then the stored From reference
            // is selected.
            valueSet.InsertRow(0);
            valueSet.Select(fromRef, true);
            aCtrl.DataSet = valueSet;
         }
         catch (System.Exception err)
         {
            aView.ErrorState.Set(err, AppError.Error);
         }
      }

      [AlfaMethod("EditorHandler", "OnGetControlData")]
      public void OnGetToSupports(IAlfaView aView, IAlfaControl aCtrl)
      {
         try
         {
            AlfaDataSet valueSet = bmm.GetChainSupports(chainRef);
            AlfaReference toRef = Cntx.GetRefValue(aView.BaseReference, "To");
            // Works like the From list but selects the stored To reference.
            valueSet.InsertRow(0);
            valueSet.Select(toRef, true);
            aCtrl.DataSet = valueSet;
         }
         catch (System.Exception err)
         {
            aView.ErrorState.Set(err, AppError.Error);
         }
      }

      [AlfaMethod("EditorHandler", "OnExitView")]
      public void OnExitView(IAlfaView aView, bool bRes)
      {
         if (!bRes)
         {
            return;
         }
         try
         {
            AlfaReference fromRef = Cntx.GetRefValue(aView.BaseReference, "From");
            AlfaReference toRef = Cntx.GetRefValue(aView.BaseReference, "To");
            AlfaSql sql = new AlfaSql("BAMChainConnection", "", "");
            // Matches connections whose From contains this From and whose To contains this To. A
            // match is reported on the view's error state, not thrown to the caller.
            sql.Where = "(AND From Contains " + fromRef.ToSqlString() + " To Contains " + toRef.ToSqlString() + " )";
            if (!AlfaDataSet.IsNullOrEmpty(Cntx.GetDataSet(sql)))
            {
               throw new AlfaSolutionException(SolTr.Translate("The same connection already exists"));
            }
         }
         catch (System.Exception err)
         {
            aView.ErrorState.Set(err, AppError.Error);
         }
      }
   }
}
