/*
 * Builds, for the base object, a read-only tree of evaluation indicators grouped under their
 * aspects, and handles the list's actions, edits and navigation. OnGetData reads the aspect
 * references named by ViewParameters. It asks an EvaluationManager for each aspect's indicators
 * and merges them under one group row per aspect. OnBeforeEdit stores the selected row in iSelRow,
 * and the next OnGetData reselects it and clears it. OnBeforeEdit also either prepares a writable
 * copy of the whole tree for group editing, or hands the editor a new temporary Indicator or an
 * existing one opened for update.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
   [AlfaClass("PresentationObjectHandler")]
   public class ObjectAspectEvaluationDataSet : AlfaExecutable
   {
      /// <summary>
      /// Row index saved by OnBeforeEdit, with -1 meaning none. After a rebuild, OnGetData
      /// reselects that row and resets the field, so the selection survives the refresh that
      /// follows an edit.
      /// </summary>
      private int iSelRow = -1;

      public ObjectAspectEvaluationDataSet() : base()
      {}

      [AlfaMethod("PresentationObjectHandler", "OnGetData")]
      public void OnGetData(AlfaPresentationDataSet anObject)
      {
         try
         {
            // Cleared first so that an early return or an exception leaves no stale rows on
            // screen.
            anObject.DataSet = null;

            EvaluationManager mgr = new EvaluationManager(Cntx);
            mgr.EvaluationClassSettingsKey = "AspectEvaluationTypes";

            ////// use base ref array and get the aspect references
            string sViewParameters = anObject.ViewParameters;
            // The ViewParameters string is used as the name of the reference-array attribute read
            // from the base object; its entries are the aspects.
            AlfaRefArray parentRefs = Cntx.GetRefArrayValue(anObject.BaseReference, sViewParameters);

            if (parentRefs.Count == 0)
            {
               anObject.EnableAllButtons(false);
               return;
            }

            // Group rows are added in the order of this data set, and each group row's label comes
            // from its Name column.
            AlfaDataSet groups = Cntx.GetDataSet(parentRefs, "Name", "Name");
            ////// merge the DataSets into one
            AlfaDataSet retDataSet = null;
            for (int i = 0; i < groups.Count; i++)
            {
               // One manager serves every aspect; switching its Aspect before each call makes
               // CreateIndicatorDataSet return only that aspect's indicators.
               mgr.Aspect = groups[i].Reference;
               AlfaDataSet tmpds = mgr.CreateIndicatorDataSet(anObject.BaseReference, false, null);

               // An aspect with no indicators is skipped; the other aspects are still listed.
               if (tmpds == null || tmpds.Count == 0)
               {
                  continue;
               }

               // Added to every per-aspect set so it has the same columns as the merged set, which
               // is copied from the first non-empty one.
               tmpds.AddColumn("Group", AlfaValueType.String, false);
               AlfaDataSetRow grouprow;
               if (retDataSet == null)
               {
                  // Created lazily from the first aspect that has indicators, so the merged set
                  // gets that set's columns, including Group. The Group column is inserted at
                  // display position 0 with width 20.
                  retDataSet = tmpds.CreateEmptyCopy(true);
                  retDataSet.IsTree = true;
                  AlfaDataSetColInfo column = new AlfaDataSetColInfo(SolTr.Translate("Group"), retDataSet.GetColIndex("Group"), 20);
                  retDataSet.Info.Columns.Insert(0, column);
               }

               // Each aspect becomes a top-level row holding the aspect reference. Example: aspect
               // A with 2 indicators, B with none and C with 1 gives rows A, a1, a2, C, c1, and B
               // is left out.
               grouprow = retDataSet.AddEmptyRow(groups[i].Reference);

               ////// Add the group name to the group row
               retDataSet.PutValue(retDataSet.Count - 1, "Group", groups.GetString(i, "Name"));

               for (int j = 0; j < tmpds.Count; j++)
               {
                  // Each indicator row is attached as a child of the group row and also appended
                  // to the flat row list, so indices keep the order group, then its children.
                  grouprow.AddRow(tmpds[j]);
                  ////// add one level deeper to the tree...
                  retDataSet.Rows.Add(tmpds[j]);
               }

               grouprow.IsExpanded = true;
            }

            // Reached when no aspect in the name-sorted data set has indicators.
            if (retDataSet == null)
            {
               anObject.EnableAllButtons(false);
               return;
            }

            EvaluationManager.MakeDataSetReadOnly(Cntx, retDataSet, true);
            // Sorting would break the group-then-children order that the tree and the aspect
            // lookup in OnBeforeEdit depend on.
            retDataSet.IsSortable = false;
            anObject.DataSet = retDataSet;

            if (anObject.DataSet != null && anObject.DataSet.Count > 0)
            {
               anObject.EnableButton("EditEvaluation", true);
               anObject.EnableButton("SetDefaultValues", true);

               // Restores the row that was selected before the last edit.
               if (iSelRow != -1)
               {
                  anObject.DataSet.Select(iSelRow, true);
               }
               // Reset so that a later refresh that does not follow an edit does not reselect an
               // old row.
               iSelRow = -1;
            }
            else
            {
               anObject.EnableButton("EditEvaluation", false);
               anObject.EnableButton("SetDefaultValues", false);
            }

            ////// sets what may be editable, so we pass this on to the tree
            mgr.MarkEditableIndicators(anObject.DataSet);
         }
         catch (Exception anError)
         {
            // Failures are reported through the object's ErrorState and are not rethrown.
            anObject.ErrorState.Set(anError, AppError.Error);
         }
      }


      ////////////////////////////////////////////////////////
      ////// Event    : OnExecuteAction(PO)
      ////// Purpose  : to be executed when user clicks on the PO's action button.
      ////// In      : AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo
      [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
      public void OnExecuteAction(AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo)
      {
         try
         {
            AlfaDataSet ds = ((AlfaPresentationDataSet)anObject).DataSet;

            ////// Value must be in the DataSet, do nothing if it's not..
            if (ds == null || ds.Count == 0)
            {
               return;
            }

            // The aspects are read again from the base object, and default indicators are created
            // for each one against the current data set.
            if (anInfo.Name == "SetDefaultValues")
            {
               string sViewParameters = anObject.ViewParameters;
               AlfaRefArray parentRefs = Cntx.GetRefArrayValue(anObject.BaseReference, sViewParameters);

               if (parentRefs.Count == 0)
               {
                  return;
               }
               EvaluationManager mgr = new EvaluationManager(Cntx);
               for (int i = 0; i < parentRefs.Count; i++)
               {
                  mgr.Aspect = parentRefs[i];
                  mgr.CreateDefaultIndicators(anObject.BaseReference, ds);
               }
            }
         }
         catch (Exception anError)
         {
            anObject.ErrorState.Set(anError, AppError.Error);
         }
      }

      ////////////////////////////////////////////////////////
      ////// Event    : OnBeforeEdit(FilterableDataSetBasedPO)
      ////// Purpose  : to be execute before edit.
      ////// In      : AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo

      [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
      public void OnBeforeEdit(AlfaPresentationDataSet anObject, PrideRen.AlfaActionInfo anInfo)
      {
         try
         {
            if (anObject.DataSet == null)
            {
               return;
            }

            // Only the first selected row counts; it is kept for OnGetData and for the aspect
            // search below.
            AlfaIntArray selectedRows = anObject.DataSet.SelectedIndexes;

            if (selectedRows.Count != 0)
            {
               iSelRow = selectedRows[0];
            }

            if (anInfo.Name == "GroupEdit")
            {
               AlfaDataSet ds = anObject.DataSet;
               // GroupEdit works on a copy, so the displayed tree stays read-only and keeps its
               // expanded state.
               AlfaDataSet editds = ds.CreateEmptyCopy(true);
               editds.CopyFrom(ds);
               ////// we expand the top groups to be able to check the aspect values
               for (int i = editds.Count - 1; i >= 0; i--)
               {
                  if (editds[i].Level == 0 && !editds[i].IsExpanded)
                  {
                     editds.ExpandRow(i);
                  }
               }
               EvaluationManager.MakeDataSetReadOnly(Cntx, editds, false);
               // The editable copy is handed to the edit view through the EvaluationDataSet
               // global.
               anObject.Globals["EvaluationDataSet"] = editds;
            }
            else
            {
               if (selectedRows.Count == 0)
               {
                  return;
               }

               int row = selectedRows[0];
               // An indicator row's own reference is its indicator type, which is why it is looked
               // up in the evaluation type's IndicatorTypes.
               AlfaReference rootRef = anObject.DataSet[row].Reference;
               AlfaReference evaluationTypeRef = anObject.DataSet.GetReference(row, "EvaluationType");
               AlfaReference indicatorRef = anObject.DataSet.GetReference(row, "IndicatorRef");

               EvaluationType evaluationType = new EvaluationManager(Cntx).GetEvaluationType(evaluationTypeRef);

               if (evaluationType == null)
               {
                  throw new AlfaSolutionException(SolTr.Translate("The evaluation type does not exist."));
               }

               IndicatorType indType = evaluationType.IndicatorTypes.Find(rootRef);
               if (indType == null)
               {
                  throw new AlfaSolutionException(SolTr.Translate("The indicator type does not exist."));
               }
               // Externally computed and aggregated indicator types are refused, because their
               // values are not entered by hand.
               if (indType.ExternComputed)
               {
                  throw new AlfaSolutionException(SolTr.Translate("This is an externally computed indicator type and therefore cannot be edited."));
               }
               if (indType.IsComputation)
               {
                  throw new AlfaSolutionException(SolTr.Translate("This is an aggregated indicator type and therefore cannot be edited."));
               }

               // An empty IndicatorRef means this object has no indicator yet for that type, so a
               // temporary one is built.
               if (indicatorRef.IsEmpty)
               {
                  AlfaReference tmpAspectRef = AlfaReference.Empty;
                  ////// Find aspectRef
                  for (int i = iSelRow; i >= 0; i--)
                  {
                     if (anObject.DataSet[i].Rows != null && anObject.DataSet[i].Rows.Count != 0)
                     {
                        tmpAspectRef = anObject.DataSet[i].Reference;
                        break;
                     }
                  }
                  if (tmpAspectRef.IsEmpty)
                  {
                     throw new AlfaSolutionException(SolTr.Translate("Cannot find the indicator's aspect."));
                  }

                  ////// New one
                  AlfaClass clIndicator = Cntx.ModelSource.FindClassByName("Indicator");
                  AlfaInstance tmpInstance = Cntx.ModelSource.CreateTmpInstance(clIndicator);
                  if (tmpInstance == null)
                  {
                     throw new AlfaSolutionException(SolTr.Translate("Cannot create the aspect indicator."));
                  }
                  anInfo.Instance = tmpInstance;
                  // The name is "evaluation type name:indicator type name". The existing-indicator
                  // branch sets the same name.
                  anInfo.Instance.PutValue("Name", evaluationType.Name + ":" + indType.Name);

                  // These four relations tie the new indicator to the object, the evaluation type,
                  // the indicator type and the aspect found above.
                  Cntx.AddRelation(tmpInstance.Reference, "Object", anObject.BaseReference);
                  Cntx.AddRelation(tmpInstance.Reference, "EvaluationType", evaluationTypeRef);
                  Cntx.AddRelation(tmpInstance.Reference, "IndicatorType", rootRef);
                  Cntx.AddRelation(tmpInstance.Reference, "Aspect", tmpAspectRef);
               }
               else
               {
                  // An existing indicator is opened for update and given to the editor in place of
                  // a new one.
                  AlfaInstance ins = Cntx.GetInstanceForUpdate(indicatorRef);
                  if (ins == null)
                  {
                     throw new AlfaSolutionException(SolTr.Translate("The indicator does not exist."));
                  }

                  ins.PutValue("Name", evaluationType.Name + ":" + indType.Name);

                  anInfo.Instance = ins;
               }
            }
         }
         catch (Exception anError)
         {
            anObject.ErrorState.Set(anError, AppError.Error);
         }
      }

      [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
      public void OnBeforeNavigate(AlfaPresentationDataSet anObject, PrideRen.AlfaActionInfo anInfo)
      {
         try
         {
            AlfaIntArray selection = anObject.DataSet.SelectedIndexes;
            if (selection.Count == 0)
            {
               return;
            }

            int row = selection[0];
            AlfaReference scReference = anObject.DataSet[row].Reference;
            AlfaReference indRef = anObject.DataSet.GetReference(row, "IndicatorRef");
            // Group rows and indicator types without an indicator return here and leave anInfo
            // unchanged.
            if (indRef.IsEmpty)
            {
               return;
            }

            anInfo.Reference = indRef;
            // Sends navigation to the indicator's object view.
            anInfo.View = "ObjectView:IND_ObjectView";
         }
         catch (Exception anError)
         {
            anObject.ErrorState.Set(anError, AppError.Error);
         }
      }
   }
}
