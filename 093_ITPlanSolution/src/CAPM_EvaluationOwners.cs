/*
 * Extends the map-structure capability view so an evaluation group can be made the owner of
 * capabilities. OnGetData lets the base class build the rows, reads the context's EvaluationGroup
 * into ownerRef, highlights rows that group already owns and disables SetOwner when no group is
 * chosen. OnExecuteAction depends on ownerRef from the last OnGetData: SetOwner relates the
 * selected capabilities to it, ClearOwner drops each selected capability's current owner, and both
 * move the Main flag on CapabilityIndicator records to match.
 */
using System;
using System.Drawing;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class CAPM_EvaluationOwners : CAPM_MapStructure
	{
		#region 【F】 FIELDS
		/// <summary>
		/// Written by OnGetData and read by SetOwner; while it is empty, SetOwner changes nothing.
		/// </summary>
		private AlfaReference ownerRef = AlfaReference.Empty;
		#endregion

		#region ○ CT ○  *** CONSTRUCTOR ***
		public CAPM_EvaluationOwners() {}
		#endregion
		#region ■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■

		#region ○ OV MaHa  OnGetData
		[AlfaMethod("PresentationObjectHandler","OnGetData")]
		override public void OnGetData(AlfaPresentationDataSet anObject) 
		{
			base.OnGetData(anObject);
			// Returning here keeps the base class's error instead of overwriting it.
			if (anObject.ErrorState.IsError)
			{
				return;
			}
			try
			{
				if ((anObject.DataSet == null) || (anObject.DataSet.Count == 0))
				{
					return;
				}
				// Refreshed only when the data set has rows, since the empty case returns above.
				ownerRef = Cntx.GetRefValue(anObject.ContextReference,"EvaluationGroup");
				if (ownerRef.IsEmpty)
				{
					anObject.EnableButton("SetOwner", false);
				}
				if (!ownerRef.IsEmpty)
				{
					AlfaDataSetRowArray rows = GetAllDataSetRows(anObject.DataSet);
					int ownerColIndex = anObject.DataSet.GetColIndex("Owner");
					for (int i = 0; i < rows.Count; i++)
					{
						// Rows are matched on the Owner reference column, while the visible owner
						// text comes from OwnerName.
						if (rows[i].GetReference(ownerColIndex).Equals(ownerRef))
						{
							rows[i].RowInfo = new AlfaDataSetRowInfo(Color.DarkBlue);
						}
					}
				}
				AlfaDataSet ds = anObject.DataSet;
				ds.Info.CreateColInfo(SolTr.Translate("Business Capability"), ds.GetColIndex("Name"));
				ds.Info.CreateColInfo(SolTr.Translate("Evaluation Owner"), ds.GetColIndex("OwnerName")).IsTreeColumn = false;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
		#endregion

		#region ○ OM MaHa  OnExecuteAction
		[AlfaMethod("PresentationObjectHandler","OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo) 
		{
			try
			{
				AlfaDataSet ds = ((AlfaPresentationDataSet)anObject).DataSet;
				if ((ds == null) || (ds.Count == 0))
				{
					return;
				}
				AlfaDataSetRowArray rows = GetAllDataSetRows(ds);
				int ownerColIndex = ds.GetColIndex("Owner");
				switch (anInfo.Name)
				{
					case "SetOwner":
						// SetOwner has no target without a group from the last data load.
						if (ownerRef.IsEmpty)
						{
							return;
						}
						for (int i = 0; i < rows.Count; i++)
						{
							if (rows[i].IsSelected)
							{
								AlfaReference owner = rows[i].GetReference(ownerColIndex);
								// Rows the group already owns are skipped. For a row owned by A
								// with ownerRef B, a relation to B is added, A's Main = 1
								// indicators on that capability become 0, and B's Main = 0
								// indicators become 1.
								if (!owner.Equals(ownerRef))
								{
									Cntx.AddRelation(rows[i].Reference, "EvaluationOwner", ownerRef);
									// The Main flag moves with the owner: the old owner's
									// indicators on this capability, if it had an owner, lose it,
									// then the new owner's indicators gain it.
									AlfaUpdateSql up;
									if (!owner.IsEmpty)
									{
										up = new AlfaUpdateSql("CapabilityIndicator");
										up.Where = "(AND Object CONTAINS '"+rows[i].Reference+"' Evaluator CONTAINS '"+owner+"' Main = 1)";
										up.Update = "Main = 0";
										Cntx.ModelSource.ExecuteCommandSql(up);
									}
									up = new AlfaUpdateSql("CapabilityIndicator");
									up.Where = "(AND Object CONTAINS '"+rows[i].Reference+"' Evaluator CONTAINS '"+ownerRef+"' Main = 0)";
									up.Update = "Main = 1";
									Cntx.ModelSource.ExecuteCommandSql(up);
								}
							}
						}
						break;
					// ClearOwner ignores ownerRef and uses each selected row's own Owner column,
					// skipping rows that have none.
					case "ClearOwner":
						for (int i = 0; i < rows.Count; i++)
						{
							if (rows[i].IsSelected)
							{
								AlfaReference owner = rows[i].GetReference(ownerColIndex);
								if (!owner.IsEmpty)
								{
									Cntx.RemoveRelation(rows[i].Reference, "EvaluationOwner", owner);
									AlfaUpdateSql up = new AlfaUpdateSql("CapabilityIndicator");
									up.Where = "(AND Object CONTAINS '"+rows[i].Reference+"' Evaluator CONTAINS '"+owner+"' Main = 1)";
									up.Update = "Main = 0";
									Cntx.ModelSource.ExecuteCommandSql(up);
								}
							}
						}
						break;
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
		#endregion
		#endregion
	}
}
