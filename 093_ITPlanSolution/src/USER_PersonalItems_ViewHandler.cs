/*
 * Lists the classes in which the viewed person has items. OnEnterView stores the view's base
 * reference as personRef, which the filters read, so it must run before OnGetClasses. OnGetClasses
 * reads the class entries from the XML definition of the "UserItemsDataSet" control and skips
 * excluded classes. It passes the names to the overridable FilterByEmptyObjects, then sorts them
 * and binds their translated captions. When no ClassName is stored yet, the first class is
 * selected and saved.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
   [AlfaClass("ViewHandler")]
   public class USER_PersonalItems_ViewHandler : AlfaExecutable
   {

      /// <summary>
      /// Reference of the viewed person; empty until OnEnterView runs, and used by every
      /// FilterByEmptyObjects override.
      /// </summary>
      protected AlfaReference personRef = AlfaReference.Empty;

      public USER_PersonalItems_ViewHandler() : base()
      {
      }

      [AlfaMethod("ViewHandler", "OnEnterView")]
      public virtual void OnEnterView(IAlfaView aView)
      {
         try
         {
            personRef = aView.BaseReference;
         }
         catch (Exception ex)
         {
            aView.ErrorState.Set(ex, AppError.Error);
         }
         
      }

      [AlfaMethod("ViewHandler", "OnGetControlData")]
      public virtual void OnGetClasses(IAlfaView aView, IAlfaControl aCtrl)
      {
         try
         {

            IAlfaControl lDataCtrl;
            lDataCtrl = aView.FindControl("UserItemsDataSet");
            // Without the data-set control there is no definition to read, so the class control is
            // left unfilled.
            if (lDataCtrl == null || lDataCtrl.ControlDef == null) return;
            string lXmlDef = ((AlfaControl)lDataCtrl).PresentationObject.XmlDef;

            ObjectDataSetDef lODSDef = new ObjectDataSetDef(Cntx);
            lODSDef.ReadXml(lXmlDef);

            AlfaStrArray lArray = new AlfaStrArray();
            for (int ii = 0; ii < lODSDef.Entries.Count; ii++)
            {
               String lClassName = lODSDef.Entries[ii].ClassName;
               if (Cntx.ModelSource.Solution.IsClassExcluded(lClassName))
               {
                  continue;
               }
               lArray.Adjoin(lClassName);
            }

            FilterByEmptyObjects(lArray);

            lArray.Sort();
            aCtrl.DataSet = CommonUtil.CreateClassTrCaptionsDataSet(Cntx, lArray);
            String lCurClassName = Cntx.GetStrValue(aView.ContextReference, "ClassName");
            // With an empty class list, ClassName stays "" and no default is saved.
            if (lCurClassName == "" && lArray.Count > 0)
            {
               lCurClassName = lArray[0];
               Cntx.PutValue(aView.ContextReference, "ClassName", lArray[0]);
            }
            aCtrl.DataSet.Select(lCurClassName, true);

         }
         catch (Exception ex)
         {
            aView.ErrorState.Set(ex, AppError.Error);
         }

      }

      /// <summary>
      /// Walks backwards so removing a name does not shift the entries still to be visited. A class
      /// is dropped when it is unknown, has no ResponsibleUser property, or has no instance whose
      /// ResponsibleUser contains personRef.
      /// </summary>
      protected virtual void FilterByEmptyObjects(AlfaStrArray aClassNames)
      {
        
         for (int ii = aClassNames.Count - 1; ii >= 0; ii--)
         {
            String lClass;
            lClass = aClassNames[ii];

            AlfaClass lC;
            lC = Cntx.ModelSource.FindClassByName(lClass);
            if (lC == null || lC.GlobalProperties.Find("ResponsibleUser") == null)
            {
               aClassNames.Remove(lClass);
               continue;
            }
            AlfaSql lSQL;
            lSQL = new AlfaSql(lClass, "", "");
            lSQL.Where = "ResponsibleUser CONTAINS '" + personRef?.ToString() + "'";
            AlfaDataSet lDS = Cntx.GetDataSet(lSQL);

            if (lDS == null || lDS.Count == 0)
            {
               aClassNames.Remove(lClass);
            }
         }
      }

   }
}
