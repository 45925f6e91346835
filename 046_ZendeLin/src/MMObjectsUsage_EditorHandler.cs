/*
 * Lists where a set of model objects is used, limited to one class or to all classes. OnEnterView
 * builds an analyzer over the model source and reads the objects from the view globals.
 * OnGetClasses fills the class control and remembers it. OnGetDataSet then reads that control's
 * selection and asks the analyzer for the usage data. OnGetClasses must therefore run before
 * OnGetDataSet. Errors go to the view or presentation error state.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System.Collections.Generic;

namespace ZendeLin
{
   [AlfaClass("EditorHandler")]
   public class MMObjectsUsage_EditorHandler : AlfaExecutable
   {
      /// <summary>
      /// Pseudo-entry shown first in the class list; it maps to an empty class name.
      /// </summary>
      protected const string GENERELL = "<CLASS INDEPENDENT>";

      private AlfaMMAnalyzer analyzer;

      private AlfaControl clsControl;

      private List<IDefAttributes> objects = new List<IDefAttributes>();

      #region EditorHandler

      [AlfaMethod("EditorHandler", "OnEnterView")]
      public void OnEnterView(IAlfaView aView)
      {
         try
         {
            analyzer = new AlfaMMAnalyzer(Cntx.ModelSource);
            // With `as`, a missing or differently typed global yields null, replacing the initial
            // empty list.
            objects = aView.Globals["EXP_ShowUsage"] as List<IDefAttributes>;
         }
         catch (System.Exception ex)
         {
            aView.ErrorState.Set(ex, AppError.Error);
         }
      }

      [AlfaMethod("EditorHandler", "OnGetControlData")]
      public virtual void OnGetClasses(IAlfaView aView, AlfaControl aControl)
      {
         try
         {
            clsControl = aControl;
            AlfaStrArray classes = Cntx.ModelSource.GetAllClassNames(populateKernel: true, onlyStructClasses: true);
            classes.Sort();
            // Inserted after sorting so it stays first, and selecting index 0 makes it the
            // default.
            classes.Insert(0, GENERELL);
            aControl.DataSet = Cntx.CreateStringDataSet(classes);
            aControl.DataSet.Select(0, bSelect: true);
         }
         catch (System.Exception ex)
         {
            aView.ErrorState.Set(ex, AppError.Error);
         }
      }

      [AlfaMethod("EditorHandler", "OnGetPresentationData")]
      public virtual void OnGetDataSet(AlfaPresentationDataSet anObject)
      {
         try
         {
            // This is null if OnGetClasses has not run; the resulting exception is recorded below.
            string selectedClass = clsControl.Data;
            if (selectedClass == GENERELL)
            {
               anObject.DataSet = analyzer.GetObjectsUsage("", objects);
            }
            else
            {
               anObject.DataSet = analyzer.GetObjectsUsage(selectedClass, objects);
            }
         }
         catch (System.Exception ex)
         {
            anObject.ErrorState.Set(ex, AppError.Error);
         }
      }

      [AlfaMethod("EditorHandler", "OnExitView")]
      public void OnExitView(IAlfaView aView, bool bRes)
      {
      }

      #endregion

   }
}
