/*
 * Lets a view edit manual project rankings and their comments on a private copy of a ranking data
 * set, then writes the edited rows back as ProjectRank instances. OnEnterView copies the
 * "RankingDataSet" view global into the field ds, OnGetControlData hands that copy to the control,
 * and OnExitView walks its changed rows. Each handler reports exceptions to the view's error state
 * instead of throwing.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class PRJG_ManualRankingEditorHandler : AlfaExecutable
	{
		private AlfaDataSet ds = null;

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView) 
		{
			try {
				AlfaDataSet prjRanksDataSet = (AlfaDataSet)aView.Globals["RankingDataSet"];
				using (AlfaBuffer buf = new AlfaBuffer()) 
				{
					// The global data set is written into a buffer and read back into a new data
					// set, so edits in the view land on the copy; Reset is called between the
					// write and the read.
					prjRanksDataSet.PutIntoBuffer(buf);
					buf.Reset();
					ds = Cntx.CreateDataSet("", "");
					ds.GetFromBuffer(buf);
					ds.Info = prjRanksDataSet.Info;
					// Cell info is created for every row of the RankingManually and Comment
					// columns; a column index of -1 means the column is absent and its loop is
					// skipped.
					int colIndex = ds.GetColIndex("RankingManually");
					if (colIndex != -1) 
					{
						for (int i = 0; i < ds.Count; i++) 
						{
							// Create attribute info for each cell
							ds.CreateCellInfo(i, colIndex, false);
						}
					}
					colIndex = ds.GetColIndex("Comment");
					if (colIndex != -1) 
					{
						for (int i = 0; i < ds.Count; i++) 
						{
							// Create attribute info for each cell
							ds.CreateCellInfo(i, colIndex, false);
						}
					}
				}
			} 
			catch (Exception e) 
			{
				aView.ErrorState.Set(e, AppError.None);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetDataSet (IAlfaView aView, IAlfaControl aCtrl) 
		{
			try 
			{
				// If OnEnterView failed before creating the copy, ds is still null and the control
				// receives null.
				aCtrl.DataSet = ds;
			} 
			catch (Exception e) 
			{
				aView.ErrorState.Set(e, AppError.None);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView (IAlfaView aView, bool bRes) 
		{
			try 
			{
				// Nothing is saved unless bRes is true and the copy exists; only rows flagged
				// Changed are written.
				if (bRes && ds != null) 
				{
					for (int i = 0; i < ds.Count; i++) 
					{
						if (ds[i].Changed) 
						{
							string comments = ds.GetString(i, "Comment");
							AlfaReference rankRef = ds.GetReference(i, "RankRef");
							int rank = ds.GetInt(i, "RankingManually");
							// int.MinValue is taken as an emptied rank: an existing ProjectRank is
							// deleted, and a row with no rank reference is left alone.
							if (rank == int.MinValue) 
							{
								if (!rankRef.IsEmpty) 
								{
									Cntx.DeleteInstance(rankRef);
								}
							} 
							else 
							{
								AlfaInstance instance = null;
								// A new ProjectRank is related to the row's project reference and
								// to the view's base reference as its Group.
								if (rankRef.IsEmpty) 
								{
									instance = Cntx.CreateInstance("ProjectRank");
									Cntx.AddRelation(instance.Reference, "Project", ds[i].Reference);
									Cntx.AddRelation(instance.Reference, "Group", aView.BaseReference);
								} 
								else 
								{
									instance = Cntx.GetInstanceForUpdate(rankRef);
								}
								Cntx.PutValue(instance, "Rank", rank);
								// An empty or null comment clears the stored Comment.
								if (!string.IsNullOrEmpty(comments))
									Cntx.PutValue(instance, "Comment", comments);
								else
									Cntx.ClearValue(instance, "Comment");
							}
						}
					} 
				}
			} 
			catch (Exception e) 
			{
				aView.ErrorState.Set(e, AppError.None);
			}
		}

	}
}
