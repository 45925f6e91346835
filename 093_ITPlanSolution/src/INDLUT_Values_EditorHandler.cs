/*
 * Edits the values of an indicator lookup table stored on the viewed instance. On entering the
 * view it creates an evaluation manager and loads the table from the instance. On a presentation
 * request it builds an expanded dataset of the table structure for the grid. On confirmed exit it
 * rebuilds the table's cell list from the edited rows and writes it back. The fields table,
 * evalMan and tableDS carry state between these steps, so they must run in the order enter,
 * present, exit.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClassAttribute("EditorHandler")]
	public class INDLUT_Values_EditorHandler : ArtifactEditorHandler
   {
      /// <summary>
      /// Loaded in OnEnterView, and its Cells list is rebuilt in OnExitView.
      /// </summary>
      protected IndicatorLookupTable table;
      protected EvaluationManager evalMan;
      /// <summary>
      /// The grid's dataset; OnExitView reads the edited values from it, so OnGetPresentationData
      /// must have run first.
      /// </summary>
      protected AlfaDataSet tableDS;

      public INDLUT_Values_EditorHandler()
		{
		}

      [AlfaMethodAttribute("EditorHandler", "OnEnterView")]
      public override void OnEnterView(IAlfaView aView)
      {
         try
         {
            // Kept in a field because both the table load and the dataset build need the same
            // evaluation manager.
            evalMan = new EvaluationManager(Cntx);

            table = IndicatorLookupTable.CreateFromInstance(Cntx, evalMan, aView.BaseReference);
         }
         catch (Exception ex)
         {
            // Errors go to the view instead of being thrown, which leaves table unset.
            aView.ErrorState.Set(ex);
         }
      }

      [AlfaMethodAttribute("EditorHandler", "OnGetPresentationData")]
      public void OnGetPresentationData(AlfaPresentationObject anObject)
      {
         try
         {
            tableDS = IndicatorLookupTable.CreateTableStructureDataSet(Cntx, evalMan, table, true);
            // Expands every row so that nested rows are shown in the grid.
            tableDS.ExpandAllRows();
            ((PageableDataSetBasedPO)(AlfaPresentationDataSet)anObject).DataSet = tableDS;
         }
         catch (Exception ex)
         {
            anObject.ErrorState.Set(ex);
         }
      }

      [AlfaMethodAttribute("EditorHandler", "OnExitView")]
      public override void OnExitView(IAlfaView aView, bool bRes)
      {
         try
         {
            if(bRes)
            {
               // Cells are cleared first so the list ends up holding only cells that still have a
               // value; cleared cells drop out.
               table.Cells.Clear();

               for(int i=0; i<tableDS.Count; i++)
               {
                  AlfaDataSetRow aRow = tableDS[i];

                  // Top-level rows tagged with an IndicatorType are skipped; indicator rows are
                  // searched among the child rows of the other rows.
                  if (aRow.Tag is IndicatorType)
                     continue;

                  AlfaDataSetRowArray arays = new AlfaDataSetRowArray();
                  aRow.GetAllChildRows(arays);

                  for (int j = 0; j < arays.Count; j++)
                  {
                     AlfaDataSetRow bRow = arays[j];

                     if(bRow.Tag is IndicatorType)
                     {
                        // Column 0 is skipped, and value column k maps to cell info k-1; for
                        // example, value column 3 uses Cells[2].
                        for(int k=1;k<bRow.Values.Count;k++)
                        {
                           double res = bRow.GetReal(k);

                           // double.MinValue marks an empty cell, which is not re-added to the
                           // table.
                           if (res != double.MinValue)
                           {
                              AlfaDataSetCellInfo cellinfo = bRow.Cells[k - 1];

                              // The null-conditional skips columns that have no cell info or a
                              // different tag.
                              if(cellinfo?.Tag is IndicatorLookupTableCell)
                              {
                                 IndicatorLookupTableCell cell = (IndicatorLookupTableCell)cellinfo.Tag;

                                 cell.TargetValue = res;

                                 table.Cells.Add(cell);
                              }
                           }
                        }

                     }

                  }
               }

               // The rebuilt table is saved only when the view was confirmed.
               table.PutIntoInstance();
            }
         }
         catch (Exception ex)
         {
            aView.ErrorState.Set(ex);
         }
      }
   }
}
