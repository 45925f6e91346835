/*
 * Edits the attribute values attached to an object, building on ArtifactEditorHandler. OnEnterView
 * loads the values through AttributeManager into currDS, the grid data set handed out for display
 * and editing. It also keeps prevValues, which is passed to SaveChanges alongside currDS.
 * usedAttrs tracks attribute definitions already present so that the selector and the edit path
 * can refuse duplicates. Rows are added from a selector or by editing the last row, removed by
 * DeleteAttribute, and saved either by the SaveChanges action or on a confirmed exit.
 */
using System;
using PrideRen;
using System.Diagnostics.CodeAnalysis;
using AlfaCore;
using QuanoLix;
using System.Drawing;	
using ZendeLin;


namespace ITPlanSolution
{
   [AlfaClass("EditorHandler")]
   public class AttributeEditorHandler : ArtifactEditorHandler
   {

      protected AttributeValueArray prevValues;
      protected AttributeManager am;
      /// <summary>
      /// When true, no suggestor row is added, so new rows are appended at the end instead of just
      /// before the last row.
      /// </summary>
      protected bool bReadOnly = false;
      protected AlfaDataSet currDS;
      /// <summary>
      /// Attribute definitions already on the object; OnGetSelector and EditAttribute check it to
      /// block duplicates.
      /// </summary>
      protected RefHashArray usedAttrs = new RefHashArray();
      protected AlfaReference modelRef = AlfaReference.Empty;
      protected AlfaRefArray defAttrs = new AlfaRefArray();

      public AttributeEditorHandler()
      {
      }

      [AlfaMethod("EditorHandler", "OnEnterView")]
      public override void OnEnterView(IAlfaView aView)
      {
         base.OnEnterView(aView);
         try
         {
            String className = Cntx.GetClassName(aView.BaseReference);
            // Both sets are reset so that reopening the view keeps no earlier entries.
            defAttrs = new AlfaRefArray();
            usedAttrs = new RefHashArray();
            switch (className)
            {
               // A BAModel is its own model and has no mandatory attributes. A BusinessModule
               // takes the module mandatory attribute list from its model. Other classes leave
               // modelRef as it was and defAttrs empty.
               case "BAModel":
                  modelRef = aView.BaseReference;
                  break;
               case "BusinessModule":
                  modelRef = Cntx.GetRefValue(aView.BaseReference, "Model");
                  defAttrs = Cntx.GetRefArrayValue(modelRef, "ModuleMandatoryAttrs");
                  break;
            }

            am = new AttributeManager(Cntx);
            // defAttrs is passed with the object, and the same list then marks the rows that
            // cannot be removed.
            prevValues = am.GetAttributeValues(aView.BaseReference, defAttrs);
            prevValues.SortByDefName();
            currDS = am.CreateAttributesDataSet(prevValues, bReadOnly);
            am.SetUnremovableRows(currDS.Rows, defAttrs);

            if (!bReadOnly)
            {
               // Other handlers treat the last row as the suggestor: OnAddInstance and
               // EditAttribute insert before the last index, and EditAttribute acts only on an
               // edit of the last row.
               am.CreateSuggestorRow(currDS, bReadOnly);
            }
            for (int i = 0; i < currDS.Count; i++)
            {
               AlfaReference attrRef = currDS[i].Reference;
               // Only non-empty references with CompanyId 0 are recorded as used.
               if (!attrRef.IsEmpty && attrRef.CompanyId == 0)
               {
                  usedAttrs.Adjoin(attrRef);
               }
            }
         }
         catch (System.Exception err)
         {
            aView.ErrorState.Set(err, AppError.Error);
         }
      }

      [AlfaMethod("EditorHandler", "OnGetPresentationData")]
      public void OnAttributeGetData(AlfaAttributeDataSet anObject)
      {
         try
         {
            if (currDS != null && currDS.Info.Columns.Count > 0)
            {
               // Empties the first column's rectangle before the data set is handed out.
               currDS.Info.Columns[0].Rectangle = Rectangle.Empty;
            }
            anObject.DataSet = currDS;
         }
         catch (System.Exception err)
         {
            anObject.ErrorState.Set(err, AppError.Error);
         }
      }

      [AlfaMethod("EditorHandler", "OnAddInstance")]
      public void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
      {
         try
         {
            // RefBlock holds the chosen attribute definitions, and each becomes a new value row.
            AlfaRefArray shareds = anInfo.RefBlock;
            AttributeValueArray newValues = am.CreateAttributeValues(anObject.BaseReference, shareds);
            AlfaDataSet newDS = am.CreateAttributesDataSet(newValues, bReadOnly);
            am.SetUnremovableRows(newDS.Rows, defAttrs);
            // With a suggestor row, new rows go just before it. With 5 rows, they land at indexes
            // 4, 5 and onward; in a read-only data set they are appended from index 5.
            int insertIndex = currDS.Count;
            if (!bReadOnly)
            {
               insertIndex = insertIndex - 1;
            }
            for (int i = 0; i < newDS.Count; i++)
            {
               currDS.Rows.Insert(insertIndex + i, newDS[i]);
               usedAttrs.Adjoin(newDS[i].Reference);
            }
         }
         catch (System.Exception err)
         {
            anObject.ErrorState.Set(err, AppError.Error);
         }
      }

      [AlfaMethod("EditorHandler", "OnGetSelector")]
      public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
      {
         try
         {
            if (anInfo.Name == "AddNewAttribute")
            {
               AlfaSql sql = new AlfaSql("AttributeDef", "Name,Caption,Type,TypeCaption", "Name");
               AlfaDataSet valueSet = Cntx.GetDataSet(sql);
               // Walks backwards so that RemoveAt does not shift rows still waiting to be checked.
               for (int i = valueSet.Count - 1; i >= 0; i--)
               {
                  if (usedAttrs.Contains(valueSet[i].Reference))
                  {
                     valueSet.Rows.RemoveAt(i);
                  }
               }

               // An empty list after filtering raises a user-facing error instead of showing an
               // empty selector.
               if (AlfaDataSet.IsNullOrEmpty(valueSet))
               {
                  throw new AlfaSolutionException(SolTr.Translate("There are no attributes defined to be selected from."));
               }

               valueSet.SortColumns.Add("Caption");
               valueSet.SortColumns.Add("Type");
               valueSet.SortColumns.Add("TypeCaption");
               valueSet.Info = new AlfaDataSetInfo();
               valueSet.Info.CreateColInfo(SolTr.Translate("Name"), valueSet.GetColIndex("Name"), 100);
               valueSet.Info.CreateColInfo(SolTr.Translate("Caption"), valueSet.GetColIndex("Caption"), 100);
               valueSet.Info.CreateColInfo(SolTr.Translate("Type"), valueSet.GetColIndex("Type"), 20);
               valueSet.Info.CreateColInfo(SolTr.Translate("Type Caption"), valueSet.GetColIndex("TypeCaption"), 20);

               anInfo.SelectorInfo.DataSet = valueSet;
               anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
            }
         }
         catch (System.Exception err)
         {
            anObject.ErrorState.Set(err, AppError.Error);
         }
      }

      [AlfaMethod("EditorHandler", "OnExecuteAction")]
      public void OnExecuteAction(AlfaAttributeDataSet anObject, AlfaActionInfo anInfo)
      {
         try
         {
            switch (anInfo.Name)
            {
               // After saving, prevValues is rebuilt from currDS so that it reflects what was just
               // saved.
               case "SaveChanges":
                  am.SaveChanges(anObject.BaseReference, currDS, prevValues);
                  prevValues.Clear();
                  am.GetDataSetValues(currDS, prevValues);
                  break;
               case "DeleteAttribute":
                  // AttributeManager removes the selected rows and returns the freed definitions.
                  // These leave usedAttrs so they can be chosen again, and the selection and
                  // runtime settings are then cleared.
                  AlfaIntArray deletedRowIndexes = currDS.SelectedIndexes;
                  if (deletedRowIndexes.Count > 0)
                  {
                     AlfaRefArray removedAttrs = am.RemoveAttributeValues(currDS, deletedRowIndexes);
                     for (int i = 0; i < removedAttrs.Count; i++)
                     {
                        AlfaReference attrRef = removedAttrs[i];
                        usedAttrs.RemoveReference(attrRef);
                     }
                     currDS.ClearSelect();
                     anObject.SetSelection(new AlfaRefArray());
                     anObject.RunTimeSettings.Clear();
                  }
                  break;
               case "EditAttribute":
                  // Only an edit of the last row is handled here; edits to any other row pass
                  // through this code untouched.
                  if (anInfo.Row == currDS.Count - 1)
                  {
                     AttributeEditInfo editInfo = (AttributeEditInfo)anInfo.Argument;
                     AlfaReference newAttrDef = ((AlfaRefImage)editInfo.NewValue).Reference;
                     // Clearing the suggestor cell is marked as handled and makes no change.
                     if (newAttrDef.IsEmpty)
                     {
                        editInfo.SolutionHandled = true;
                        break;
                     }
                     if (usedAttrs.Contains(newAttrDef))
                     {
                        throw new AlfaSolutionException(SolTr.Translate("The attribute has already been defined for this object."));
                     }
                     AlfaRefArray shareds = new AlfaRefArray(newAttrDef);
                     AttributeValueArray newValues = am.CreateAttributeValues(anObject.BaseReference, shareds);
                     AlfaDataSet newDS = am.CreateAttributesDataSet(newValues, bReadOnly);
                     int insertIndex = currDS.Count;
                     if (!bReadOnly)
                     {
                        insertIndex = insertIndex - 1;
                     }
                     for (int i = 0; i < newDS.Count; i++)
                     {
                        currDS.Rows.Insert(insertIndex + i, newDS[i]);
                        usedAttrs.Adjoin(newDS[i].Reference);
                     }
                     editInfo.SolutionHandled = true;
                     editInfo.Changed = true;
                  }
                  break;
            }
         }
         catch (System.Exception err)
         {
            anObject.ErrorState.Set(err, AppError.Error);
         }
      }


      [AlfaMethod("EditorHandler", "OnExitView")]
      public override void OnExitView(IAlfaView aView, bool bRes)
      {
         // The base exit logic runs first; then, on a confirmed exit, the grid is saved with the
         // extra true argument.
         base.OnExitView(aView, bRes);
         if (bRes)
         {
            try
            {
               am.SaveChanges(aView.BaseReference, currDS, prevValues, true);
            }
            catch (System.Exception err)
            {
               aView.ErrorState.Set(err, AppError.Error);
            }
         }
      }
   }
}
