/*
 * Lets a user review and reorder the objects on the X and Y axes of an IT map, then writes the
 * result back when the view closes. OnEnterView reads the map from the view's globals and copies
 * its X and Y objects into two private working lists, one row per object keyed by its reference.
 * OnGetPresentationData gives each list control a dataset filled from its working list.
 * OnDetachInstance removes rows from those lists, and OnButtonClick moves the selected rows up or
 * down with wraparound. When bRes is true, OnExitView reads the rows back from the list controls,
 * drops relations to objects no longer listed and stores the new reference arrays on the base
 * object, using the map that OnEnterView set.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
   /// <summary>
   /// Handler for IT Map X/Y Axes editors.
   /// </summary>
   [AlfaClass("EditorHandler")]
   public class ITMAP_Axes_EditorHandler : AlfaExecutable
   {
      /// <summary>
      /// Map taken from the view's "ITMap" global in OnEnterView; OnExitView reads its XClass and
      /// YClass to choose which attributes to write.
      /// </summary>
      private ITMap map;
      /// <summary>
      /// Working list for the X axis: one row per X object keyed by its reference, with a single
      /// "Item" column holding its display image. Button moves and detaches change this list, and
      /// the xAxis control is filled from it.
      /// </summary>
      private AlfaDataSet ds1;
      /// <summary>
      /// Same as ds1, for the Y axis and the yAxis control.
      /// </summary>
      private AlfaDataSet ds2;
      #region Constructors
	
      /// <summary>
      /// Constructor.
      /// </summary>
      public ITMAP_Axes_EditorHandler() {}

      #endregion
       	
      #region Methods

      #region OnEnterView

      /// <summary>
      /// Handles EnterView for IT Map axes editor.
      /// </summary>
      [AlfaMethod("EditorHandler", "OnEnterView")]
      public void OnEnterView(IAlfaView aView)
      {
         try
         {
            // A missing global gives null here and leads to the exception below. The catch turns
            // it into an error state on the view rather than letting it escape the handler.
            map = (ITMap)aView.Globals["ITMap"];
            if (map == null)
            {
               throw new AlfaSolutionException(SolTr.Translate("Solution Error: The global variable ITMap is undefined."));
            }

            // Fill X-axis

            ds1 = Cntx.CreateDataSet("", "");
            ds1.Info = new AlfaDataSetInfo();
            ds1.Info.CreateColInfo(" ", 0);
            ds1.AddColumn("Item", AlfaValueType.String, false);

            AlfaDataSet xObjectSet = null;
            xObjectSet = map.XObjects;
            // When the map has no X objects, ds1 stays an empty list, and the xAxis control and
            // its buttons keep the Enabled state they already have.
            if (!AlfaDataSet.IsNullOrEmpty(xObjectSet))
            {
               for (int i = 0; i < xObjectSet.Count; i++)
               {
                  // Row i of ds1 mirrors entry i of the map's set. The row key is the object's
                  // reference, so later moves, detaches and the final save all work by reference.
                  // The shown text is the object's reference image, built with a space separator.
                  ds1.AddEmptyRow(xObjectSet[i].Reference);
                  ds1.PutValue(i, "Item", xObjectSet.GetRefImage(i, " ").Image);
               }

               // The list and both move buttons are enabled only when IsXObjectMoveable returns
               // true; a control not found on the view is skipped.
               IAlfaControl iCtrl = aView.FindControl("xAxis");
               if (iCtrl != null)
               {
                  iCtrl.Enabled = map.IsXObjectMoveable();
               }

               iCtrl = aView.FindControl("btnXUp");
               if (iCtrl != null)
               {
                  iCtrl.Enabled = map.IsXObjectMoveable();
               }

               iCtrl = aView.FindControl("btnXDown");
               if (iCtrl != null)
               {
                  iCtrl.Enabled = map.IsXObjectMoveable();
               }
            }

            // Fill Y-axis

            ds2 = Cntx.CreateDataSet("", "");
            ds2.Info = new AlfaDataSetInfo();
            ds2.Info.CreateColInfo(" ", 0);
            ds2.AddColumn("Item", AlfaValueType.String, false);

            // xObjectSet is reused for the Y objects, and the steps match the X axis but write
            // into ds2.
            xObjectSet = map.YObjects;
            if (!AlfaDataSet.IsNullOrEmpty(xObjectSet))
            {
               for (int i = 0; i < xObjectSet.Count; i++)
               {
                  ds2.AddEmptyRow(xObjectSet[i].Reference);
                  ds2.PutValue(i, "Item", xObjectSet.GetRefImage(i, " ").Image);
               }

               IAlfaControl iCtrl = aView.FindControl("yAxis");
               if (iCtrl != null)
               {
                  iCtrl.Enabled = map.IsXObjectMoveable();
               }

               iCtrl = aView.FindControl("btnYUp");
               if (iCtrl != null)
               {
                  iCtrl.Enabled = map.IsXObjectMoveable();
               }

               iCtrl = aView.FindControl("btnYDown");
               if (iCtrl != null)
               {
                  iCtrl.Enabled = map.IsXObjectMoveable();
               }
            }
         }
         catch (Exception e)
         {
            aView.ErrorState.Set(e, AppError.Error);
         }        
      }
      #endregion
		
      #region OnGetPresentationData

      /// <summary>
      /// Handles GetPresentationData for the axis lists.
      /// </summary>
      [AlfaMethod("EditorHandler", "OnGetPresentationData")]
      public void OnGetPresentationData(AlfaPresentationDataSet anObject)
      {
         try
         {
            // Any control not named xAxis gets the Y list. A new dataset is created on each call
            // and filled from the working list, so the control gets an empty set if that list was
            // never built.
            if (anObject.Control.Name == "xAxis")
            {
               anObject.DataSet = Cntx.CreateDataSet();
               if (ds1 != null)
               {
                  anObject.DataSet.CopyFrom(ds1);
               }
            }
            else
            {
               anObject.DataSet = Cntx.CreateDataSet();
               if (ds2 != null)
               {
                  anObject.DataSet.CopyFrom(ds2);
               }
            }
         }
         catch (Exception e)
         {
            anObject.ErrorState.Set(e, AppError.Error);
         }
      }
      #endregion

      #region OnDetachInstance

      /// <summary>
      /// Handles DetachInstance for selectable axis.
      /// </summary>
      [AlfaMethod("EditorHandler", "OnDetachInstance")]
      public void OnDetachInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
      {
         try
         {
            AlfaDataSet ds = null;
            // The row is removed by its reference from the working list behind the control;
            // nothing is done if that list is null or empty.
            if (anObject.Control.Name == "xAxis")
            {
               ds = ds1;
            }
            else
            {
               ds = ds2;
            }

            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
               return;
            }

            ds.RemoveRow(anInfo.Reference);
         }
         catch (Exception e)
         {
            anObject.ErrorState.Set(e, AppError.Error);
         }
      }
      #endregion
      #region OnButtonClick

      /// <summary>
      /// Handles button click for the move up/down buttons of both axes.
      /// </summary>
      [AlfaMethod("EditorHandler", "OnButtonClick")]
      public void OnButtonClick(IAlfaView aView, IAlfaControl aCtrl)
      {
         try
         {
            AlfaDataSet selectCtrlDs = null;
            AlfaDataSet ds = null;
            // Any button other than the two X buttons is treated as a Y button. The selection is
            // read from the list control, while the moves are made in the working list.
            if (aCtrl.Name == "btnXUp" || aCtrl.Name == "btnXDown")
            {
               selectCtrlDs = aView.GetControlDataSet("xAxis");
               ds = ds1;
            }
            else
            {
               selectCtrlDs = aView.GetControlDataSet("yAxis");
               ds = ds2;
            }           


            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
               return;
            }

            // Returns without change when nothing is selected in the list control.
            AlfaIntArray selection = selectCtrlDs.SelectedIndexes;
            if (selection.Count == 0)
            {
               return;
            }

            // Selection is cleared on both sets so that only the moved rows end up selected again
            // at the end.
            ds.ClearSelect();
            selectCtrlDs.ClearSelect();

            // Selected indexes are turned into references before any row moves, because indexes
            // shift as rows are removed and inserted while references do not.
            AlfaRefArray selectedRefs = new AlfaRefArray();
            for (int i = 0; i < selection.Count; i++)
            {
               selectedRefs.Add(ds[selection[i]].Reference);
            }
            // Moving up works front to back: each selected row is removed and reinserted one place
            // higher, and a row at the top wraps to the bottom via Add. With rows A,B,C and B,C
            // selected, moving B gives B,A,C and then moving C gives B,C,A; with only A selected
            // the result is B,C,A.
            if (aCtrl.Name == "btnXUp" || aCtrl.Name == "btnYUp")
            {
               for (int i = 0; i < selectedRefs.Count; i++)
               {
                  int currIndex = ds.Rows.IndexOf(selectedRefs[i]);
                  AlfaDataSetRow aRow = ds[currIndex];
                  ds.Rows.RemoveAt(currIndex);
                  int newIndex = currIndex - 1;
                  if (newIndex >= 0)
                  {
                     ds.Rows.Insert(newIndex, aRow);
                  }
                  else
                  {
                     ds.Rows.Add(aRow);
                  }
               }
            }
            else
            {
               // Moving down goes back to front for the same reason; a row at the bottom wraps to
               // the top. With rows A,B,C and C selected, the result is C,A,B. Count is read after
               // RemoveAt, so newIndex above it means the row was last.
               for (int i = selectedRefs.Count - 1; i >= 0; i--)
               {
                  int currIndex = ds.Rows.IndexOf(selectedRefs[i]);
                  AlfaDataSetRow aRow = ds[currIndex];
                  ds.Rows.RemoveAt(currIndex);
                  int newIndex = currIndex + 1;
                  if (newIndex <= ds.Count)
                  {
                     ds.Rows.Insert(newIndex, aRow);
                  }
                  else
                  {
                     ds.Rows.Insert(0, aRow);
                  }
               }
            }

            // The moved rows are selected again by reference in the working list.
            ds.Select(selectedRefs, true);
         }
         catch (Exception e)
         {
            aView.ErrorState.Set(e, AppError.Error);
         }
      }
      #endregion

      #region OnExitView

      /// <summary>
      /// Handles ExitView for IT Map axes editor.
      /// </summary>
      [AlfaMethod("EditorHandler", "OnExitView")]
      public void OnExitView(IAlfaView aView, bool bRes)
      {
         // When bRes is false the view closes without writing anything back.
         if (!bRes)
         {
            return;
         }
			
         try
         {
            // Rows are read from the list control's dataset rather than from ds1, so the saved
            // order is the one the control holds. A null dataset leaves the X attributes
            // unchanged.
            AlfaDataSet ds = aView.GetControlDataSet("xAxis");
            if (ds != null)
            {
               AlfaRefArray refs = ds.GetRowsReferences();
               // XClass "Process" writes XObjects1 and XObjects1Refs; any other class writes
               // XObjects2 and XObjects2Refs. Each stored reference missing from the new list
               // first has its relation removed, then the whole array is replaced. For example,
               // stored A,B,C and list C,A give one RemoveRelation for B and store C,A.
               if (map.XClass == "Process")
               {
                  AlfaRefArray origRefs = Cntx.GetRefArrayValue(aView.BaseReference, "XObjects1");
                  for (int i = 0; i < origRefs.Count; i++)
                  {
                     if (!refs.Contains(origRefs[i]))
                     {
                        Cntx.RemoveRelation(aView.BaseReference, "XObjects1Refs", origRefs[i]);
                     }
                  }
                  Cntx.PutValue(aView.BaseReference, "XObjects1", refs);
               }
               else
               {
                  AlfaRefArray origRefs = Cntx.GetRefArrayValue(aView.BaseReference, "XObjects2");
                  for (int i = 0; i < origRefs.Count; i++)
                  {
                     if (!refs.Contains(origRefs[i]))
                     {
                        Cntx.RemoveRelation(aView.BaseReference, "XObjects2Refs", origRefs[i]);
                     }
                  }
                  Cntx.PutValue(aView.BaseReference, "XObjects2", ds.GetRowsReferences());
               }

            }

            // The Y axis follows the same steps: YClass "Organization" picks YObjects1 and
            // YObjects1Refs, and any other class picks YObjects2 and YObjects2Refs.
            ds = aView.GetControlDataSet("yAxis");
            if (ds != null)
            {
               AlfaRefArray refs = ds.GetRowsReferences();
               if (map.YClass == "Organization")
               {
                  AlfaRefArray origRefs = Cntx.GetRefArrayValue(aView.BaseReference, "YObjects1");
                  for (int i = 0; i < origRefs.Count; i++)
                  {
                     if (!refs.Contains(origRefs[i]))
                     {
                        Cntx.RemoveRelation(aView.BaseReference, "YObjects1Refs", origRefs[i]);
                     }
                  }
                  Cntx.PutValue(aView.BaseReference, "YObjects1", ds.GetRowsReferences());
               }
               else
               {
                  AlfaRefArray origRefs = Cntx.GetRefArrayValue(aView.BaseReference, "YObjects2");
                  for (int i = 0; i < origRefs.Count; i++)
                  {
                     if (!refs.Contains(origRefs[i]))
                     {
                        Cntx.RemoveRelation(aView.BaseReference, "YObjects2Refs", origRefs[i]);
                     }
                  }
                  Cntx.PutValue(aView.BaseReference, "YObjects2", ds.GetRowsReferences());
               }
            }
         }
         catch (Exception e)
         {
            aView.ErrorState.Set(e, AppError.Error);
         }			
      }
      #endregion
      #endregion
   }
}
