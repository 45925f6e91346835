/*
 * Builds a tree view, for one solution, of the solution business processes whose inventory base
 * was deleted or now sits under a different parent, and lets the user manage their successor
 * links. OnGetData loads the inventory processes of the solution's base model and the solution's
 * own processes into two lookup tables. It compares parents through those tables and publishes one
 * row per changed process, with its successors as sub-rows. OnAddInstance and OnDetachInstance
 * then add or remove Targets relations on those rows, and the detach path also asks the plan
 * manager to drop the matching operations. The manager field is assigned only inside OnGetData, so
 * OnGetData must run before a detach.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;
using System.Drawing;
using System.Xml.XPath;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class SLNPRMD_Dependencies : ObjectRelationDataSet
	{
		/// <summary>
		/// Fetched from the presentation globals on the first OnGetData and reused afterwards;
		/// OnDetachInstance calls it without checking, so it depends on OnGetData having run first.
		/// </summary>
		protected BusinessProcessPlanManager manager = null;
		/// <summary>
		/// Recomputed on every OnGetData: true exactly when the solution's Status equals "Under
		/// Review".
		/// </summary>
		protected bool bFreezed = false;
		
		public SLNPRMD_Dependencies() {}

		#region PresentationObjectHandler
		
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData( AlfaPresentationDataSet anObject )
		{
			try
			{
				if(manager == null) manager = BusinessProcessPlanManager.GetFromGlobals(Cntx, anObject.Globals);
				
				string strReviewStatus = "Under Review";
				string strObjectStatus = Cntx.GetStrValue(anObject.BaseReference, "Status", false);
				if(strObjectStatus == strReviewStatus)
					bFreezed = true;
				else
					bFreezed = false;

				AlfaButton SolButton = anObject.Buttons.FindByOperation(ButtonOperation.None);
				// The button found by ButtonOperation.None is enabled only while the solution is
				// under review and disabled otherwise.
				if(SolButton != null) SolButton.Enabled = bFreezed;
				AlfaReference solution = anObject.BaseReference;
				// The solution's Base is the inventory model its processes came from; the
				// inventory query below is scoped to it.
				AlfaReference invSolution = Cntx.GetRefValue(solution, "Base");

				// Collect all inventory business processes that are in a model
				AlfaSql sqlInv = new AlfaSql("BusinessProcess", "BelongsTo,LevelIDNum,LevelID", "LevelIDNum,LevelID");
				sqlInv.Where = "Model CONTAINS " + invSolution.ToSqlString();
				AlfaDataSet invProDS = Cntx.GetDataSet(sqlInv);
				// Maps each inventory process to its own parent (BelongsTo). Hashtable.Add throws
				// on a repeated key, which ends in the catch below.
				Hashtable inventoryProcesses = new Hashtable();
				for(int c = 0; c < invProDS.Count; c++)
				{
					inventoryProcesses.Add(invProDS[c].Reference, invProDS.GetReference(c, "BelongsTo"));
				}

				// Collect all solution business processes and associate one inventory business process to each 
				AlfaSql sqlProc = new AlfaSql("SolutionBusinessProcess", "LevelIDNum,LevelID,Name,Base,Deleted,Targets,BelongsTo", "LevelIDNum,LevelID");
				sqlProc.Where = "Solution CONTAINS " + solution.ToSqlString();
				AlfaDataSet solProDS = Cntx.GetDataSet(sqlProc);
				solProDS.JoinColumns("LevelID,Name", "Name");
				solProDS.RemoveColumns("LevelIDNum");
				// Maps each solution process to the inventory process it was based on (Base), so
				// that a solution parent can be translated into inventory terms.
				Hashtable solutionProcesses = new Hashtable();
				for(int p = 0; p < solProDS.Count; p++)
				{
					solutionProcesses.Add(solProDS[p].Reference, solProDS.GetReference(p, "Base"));
				}

				AlfaDataSet ds = new AlfaDataSet();
				ds.IsTree = true;
				ds.AddColumn("Name", AlfaValueType.Text, false);
				ds.AddColumn("Changes", AlfaValueType.Text, false);
				ds.AddColumn("Successor", AlfaValueType.Text, false);
				ds.AddColumn("Reassigned", AlfaValueType.Text, false);
				ds.Info = new AlfaDataSetInfo();
				ds.Info.CreateColInfo(SolTr.Translate("Business Process"), ds.GetColIndex("Name")).IsTreeColumn = true;
				ds.Info.CreateColInfo(SolTr.Translate("Changes"), ds.GetColIndex("Changes")).IsTreeColumn = false;
				ds.Info.CreateColInfo(SolTr.Translate("Successors"), ds.GetColIndex("Successor")).IsTreeColumn = false;
				ds.Info.CreateColInfo(SolTr.Translate("Reassigned"), ds.GetColIndex("Reassigned"), 15).IsTreeColumn = false;
				QuanoLix.TextAttributes font = Cntx.ModelSource.GuiScheme.AppFont;
				ds.GetFont(font.Name, font.Size, FontStyle.Strikeout); //Set the default row font for this dataset.
				for(int p = 0; p < solProDS.Count; p++)
				{
					AlfaReference soProRef = solProDS[p].Reference;
					AlfaReference invProRef = solProDS.GetReference(p, "Base");
					// Processes created in the solution without an inventory base are never
					// listed.
					if (!invProRef.IsEmpty)
					{
						#region Process has Changed or has been Deleted:
						bool bChanged = false;
						bool bDeleted = solProDS.GetBool(p, "Deleted");

						if (!bDeleted)
						{
							// Parent of the base process in the inventory. A missing key yields
							// null from the Hashtable and is turned into Empty so that Equals can
							// be used below.
							AlfaReference invProRef_ = (AlfaReference)inventoryProcesses[invProRef];
							if (invProRef_ == null) invProRef_ = AlfaReference.Empty;
							AlfaReference invProAffiliation = solProDS.GetReference(p, "BelongsTo");
							// Translates the solution parent into its inventory base; a parent
							// with no entry also becomes Empty.
							AlfaReference solProAffiliation = (AlfaReference)solutionProcesses[invProAffiliation];
							if (solProAffiliation == null) solProAffiliation = AlfaReference.Empty;

							// Changed when the two parents disagree. If inventory I2 belongs to I1
							// and solution S2 (base I2) belongs to S1 (base I1), both sides are I1
							// and the row is skipped. Moving S2 under S3 (base I3) compares I1
							// with I3 and marks it Moved. Two Empty sides count as unchanged.
							bChanged = !invProRef_.Equals(solProAffiliation);
						}
						
						if ( bChanged || bDeleted )
						{
							AlfaDataSetRow row = ds.AddEmptyRow();
							row.Reference = soProRef;
							row.Values[ds.GetColIndex("Name")].Set(solProDS.GetString(p, "Name"));
							// Top-level rows carry category Changed, while successor sub-rows
							// carry Detach.
							row.Category = "Changed";
							if(bDeleted)
							{
								row.Values[ds.GetColIndex("Changes")].Set("Deleted");
								row.RowInfo = new AlfaDataSetRowInfo(Color.White, Color.Red);
							}
							else
								row.Values[ds.GetColIndex("Changes")].Set("Moved");
							// Reassign percentage from the manager. The cell background is green
							// from 66, yellow from 33 and red below that, so 50 gives yellow and
							// 20 gives red.
							int assignStat = manager.GetReassignStatistic(solution, soProRef, invProRef);
							row.Values[ds.GetColIndex("Reassigned")].Set(assignStat.ToString()+"%");
							AlfaDataSetCellInfo cInfoOp = row.CreateCellInfo(ds.GetColIndex("Reassigned"),true);
							cInfoOp.Font = ds.GetFont("Tahoma", 8, FontStyle.Regular);
							cInfoOp.FgColor = Color.Black;
							Color opColor = DSStyle.RedColor;
							if(assignStat >= 66)
								opColor = DSStyle.GreenColor;
							else if(assignStat >= 33)
								opColor = DSStyle.YellowColor;
							cInfoOp.BgColor = opColor;

							// Each target of the process becomes a sub-row only when it is itself
							// a process of this solution; targets outside the solution are left
							// out.
							AlfaRefArray successors = solProDS.GetRefArray( p, "Targets" );
							for(int i = 0; i < successors.Count; i++)
							{
								AlfaDataSetRow succ = solProDS.Rows.FindRowByReference( successors[i] );
								if ( succ != null )
								{
									AlfaDataSetRow subrow = row.CreateSubRow();
									subrow.Reference = successors[i];
									subrow.Values[ds.GetColIndex("Successor")].Set(succ.GetString(solProDS.GetColIndex("Name"), true));
									subrow.Category = "Detach";
								}
							}
						}
						#endregion
					}
				}
				// Set only when everything above succeeded; on an exception the DataSet is not
				// replaced and the error is reported instead.
				anObject.DataSet = ds;
			}
			catch ( Exception ex )
			{
				anObject.ErrorState.Set( ex, AppError.Error );
			}
		}

		/// <summary>
		/// Allows navigation only from top-level rows, which are the changed or deleted processes.
		/// Picking a successor sub-row sets an error on the presentation object.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
		public virtual void OnBeforeNavigate( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			try
			{
				AlfaDataSetRow row = ((AlfaPresentationDataSet)anObject).DataSet.Rows.FindRowByReference(anInfo.Reference);
				if(row.Parent != null)
					throw new AlfaSolutionException( 
						SolTr.Translate("Only deleted or moved business processes need to be prepared for the check in."));
			}
			catch(Exception ei)
			{
				anObject.ErrorState.Set(ei, AppError.Error);        
			}
		}

		/// <summary>
		/// Links the process of the first selected row to the added instance through Targets. With
		/// nothing selected no relation is created, and any further selected rows are ignored.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			try
			{
				AlfaRefArray refBlock = ((AlfaPresentationDataSet)anObject).DataSet.Selection;
				if ( refBlock.Count > 0 )
					Cntx.AddRelation( refBlock[0], "Targets", anInfo.Reference );
			}
			catch ( Exception ex )
			{
				anObject.ErrorState.Set( ex, AppError.Error );
			}
		}

		/// <summary>
		/// Works only on successor sub-rows: it removes the Targets relation from the parent
		/// process, then has the manager delete operations for the solution, that process and the
		/// successor. A reference with no row is ignored silently, and a top-level row reports an
		/// error.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
		public override void OnDetachInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			try
			{
				AlfaDataSetRow row = ((AlfaPresentationDataSet)anObject).DataSet.Rows.FindRowByReference( anInfo.Reference );
				if(row == null)
					return;
				if(row.Parent != null)
				{
					AlfaReference BPreference = row.Parent.Reference;
					Cntx.RemoveRelation( BPreference, "Targets", anInfo.Reference );
					//Delete Dependency
					manager.DeleteOperations(anObject.BaseReference, BPreference, anInfo.Reference);
				}
				else
					throw new AlfaSolutionException(SolTr.Translate("Only the successors of deleted business processes may be detached."));
			}
			catch ( Exception ex )
			{
				anObject.ErrorState.Set( ex, AppError.Error );
			}
		}

		#endregion
	}
}
