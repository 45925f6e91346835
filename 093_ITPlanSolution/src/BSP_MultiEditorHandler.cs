/*
 * Builds a grid of the business supports listed in the view global "BSP_References", lets the user
 * set one value on the view's base reference, and copies that value into every editable row.
 * OnEnterView must run first: it fills the shared field ds, which the presentation, button and
 * exit handlers then read. The columns depend on the class of the first reference. On exit with a
 * positive result, each editable row is written back to its instance inside one transaction.
 */
using System;
using AlfaCore;
using PrideRen;
using QuanoLix;
using System.Data;
using System.Drawing;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class BSP_MultiEditorHandler : ArtifactEditorHandler
	{
		/// <summary>
		/// One row per selected reference, with Name and the class-dependent property columns. Each
		/// row's Rights value decides whether button clicks and the save touch it.
		/// </summary>
		private AlfaDataSet ds;

		public BSP_MultiEditorHandler()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public override void OnEnterView(IAlfaView aView)
		{
			try
			{
				this.CreateBusinessSupportDataSet(aView);

				// When no dataset was built or it has no rows, this returns before the Relevance
				// controls are hidden.
				if (this.ds == null || this.ds.Count == 0) return;

				string sClassTrCaption = CommonUtil.GetClassTrCaption(this.Cntx, this.ds[0].Reference);
				aView.Caption = SolTr.Translate("Multi-Editor for") + " " + sClassTrCaption;

				// Hide Relevance IF not existing
				ITMapDef MapDef = ITMapDef.CreateMapDef(this.Cntx);
				// The Relevance column is only added when Relevance is active, so its controls are
				// hidden otherwise.
				if (!MapDef.Relevance.IsActive)
				{
					IAlfaControl c = aView.FindControl("cmbRelevance");
					if (c != null) c.Visible = false;

					c = aView.FindControl("Relevance");
					if (c != null) c.Visible = false;
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public override void OnGetStatusSet(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// The control's Parameters choose the release status definition; without one, the
				// control gets no dataset.
				this.statusDef = Cntx.ReleaseStatusManager.GetReleaseStatusDef(aCtrl.Parameters);
				if (this.statusDef == null) return;

				// StatusSet is a comma-separated list, so for example "A,B,C" yields three legal
				// values.
				AlfaStrArray arrValues = new AlfaStrArray(statusDef.StatusSet, ',');

				// Create the dataset..
				AlfaDataSet ds = this.Cntx.CreateStringDataSet(arrValues, false, false, false);

				// Translate to defined language (database)
				CommonUtil.TranslateMMDataSet(ds);

				// Read the Status property from instance
				string sCurrentValue = this.Cntx.GetStrValue(aView.BaseReference, "Status", false);
				if (ds.Count > 0)
				{
					// A legal current value is kept. Otherwise the first legal value is written to
					// the base reference and selected, so a Status of "X" with the set "A,B"
					// becomes "A".
					if (arrValues.IndexOf(sCurrentValue) != -1)
						ds.Select(sCurrentValue, true);
					else
					{
						// Set the first legal value...
						Cntx.PutValue(aView.BaseReference, "Status", arrValues[0]);
						ds.Select(0, true);
					}
				}
				else
					// When there is not any legal value, the property will be cleared..
					Cntx.ClearValue(aView.BaseReference, "Status");

				aCtrl.DataSet = ds;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public void OnGetBusinessSupport(AlfaPresentationDataSet anObject)
		{
			try
			{
				// Set the new dataset
				((PageableDataSetBasedPO)anObject).DataSet = this.ds;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetRelevance(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				ITMapDef MapDef = ITMapDef.CreateMapDef(this.Cntx);

				AlfaStrArray arrValues = MapDef.GetRelevanceValues();

				// Create the dataset..
				AlfaDataSet ds = this.Cntx.CreateStringDataSet(arrValues, true, true, false);

				// Translate to defined language (database)
				CommonUtil.TranslateMMDataSet(ds);

				aCtrl.DataSet = ds;
				// The dataset is assigned before this return, so an empty list still reaches the
				// control.
				if (ds.Count == 0) return;

				// Clear the property Relevance when its value is not legal
				string sCurrentValue = this.Cntx.GetStrValue(aView.BaseReference, "Relevance");
				// An empty Relevance is accepted. A non-empty value missing from the list is
				// cleared, and row 0 is selected.
				if (sCurrentValue != "" && arrValues.IndexOf(sCurrentValue) == -1)
				{
					Cntx.PutValue(aView.BaseReference, "Relevance", "");
					ds.Select(0, true);
				}
				else
					ds.Select(sCurrentValue, true);
			}
			catch (System.Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public void OnButtonClick(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				string sCtrlName = aCtrl.Name;
				switch (sCtrlName)
				{
					// Each case reads the value the user set on the base reference and copies it
					// into every row whose Rights include Edit. Rows that are not editable keep
					// their values.
					case "StartDate":
					{
						DateTime val = this.Cntx.GetDateTimeValue(aView.BaseReference, "StartDate");
						for (int i = 0; i < this.ds.Count; i++)
						{
							if ((this.ds[i].Rights & AccessRights.Edit) != 0)
							{
								this.ds.PutValue(i, "StartDate", val);
							}
						}
					}
					break;

					case "EndDate":
					{
						DateTime val = this.Cntx.GetDateTimeValue(aView.BaseReference, "EndDate");
						for (int i = 0; i < this.ds.Count; i++)
						{
							if ((this.ds[i].Rights & AccessRights.Edit) != 0)
							{
								this.ds.PutValue(i, "EndDate", val);
							}
						}
					}
					break;

					case "ObjectState":
					{
						string sVal = this.Cntx.GetStrValue(aView.BaseReference, "ObjectState", false);
						// The raw value is paired with its translated text, so the grid shows the
						// same kind of translated text that TranslateEnumValues produced.
						AlfaStrValue val = new AlfaStrValue(sVal, Tr.TranslateMM(sVal));

						for (int i = 0; i < this.ds.Count; i++)
						{
							if ((this.ds[i].Rights & AccessRights.Edit) != 0)
								this.ds.PutValue(i, "ObjectState", val);
						}
					}
					break;

					case "Relevance":
					{
						string sVal = this.Cntx.GetStrValue(aView.BaseReference, "Relevance", false);
						AlfaStrValue val = new AlfaStrValue(sVal, Tr.TranslateMM(sVal));

						for (int i = 0; i < this.ds.Count; i++)
						{
							if ((this.ds[i].Rights & AccessRights.Edit) != 0)
								this.ds.PutValue(i, "Relevance", val);
						}
					}
					break;

					case "Status":
					{
						string sVal = this.Cntx.GetStrValue(aView.BaseReference, "Status", false);
						AlfaStrValue val = new AlfaStrValue(sVal, Tr.TranslateMM(sVal));

						for (int i = 0; i < this.ds.Count; i++)
						{
							if ((this.ds[i].Rights & AccessRights.Edit) != 0)
								this.ds.PutValue(i, "Status", val);
						}
					}
					break;
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public override void OnExitView(IAlfaView aView, bool bRes)
		{
			// A negative result discards all the edits made in the grid.
			if (!bRes) return;

			try
			{
				if (this.ds == null) return;

				// bCommit becomes true only after every row is written. If an exception is thrown,
				// the finally block ends the transaction with false, and the outer catch reports
				// the error.
				this.Cntx.StartTransaction();
				bool bCommit = false;
				try
				{
					for (int i = 0; i < this.ds.Count; i++)
					{
						if ((this.ds[i].Rights & AccessRights.Edit) != 0)
						{
							// Rows without Edit rights and references that return no instance are
							// skipped.
							AlfaInstance instance = Cntx.GetInstanceForUpdate(this.ds[i].Reference);
							if (instance != null)
							{
								// The columns present depend on the class, so each one is checked
								// before it is written; a StrategicBusinessSupport set, for
								// example, has no StartDate or EndDate.
								if (ds.GetColIndex("StartDate") != -1)
								{
									instance.PutValue("StartDate", ds.GetDate(i, "StartDate"));
								}
								if (ds.GetColIndex("EndDate") != -1)
								{
									instance.PutValue("EndDate", ds.GetDate(i, "EndDate"));
								}
								if (ds.Columns.IndexOf("Relevance") != -1)
								{
									instance.PutValue("Relevance", ds.GetString(i, "Relevance", false));
								}
								if (ds.GetColIndex("ObjectState") != -1)
								{
									instance.PutValue("ObjectState", ds.GetString(i, "ObjectState", false));
								}
								if (ds.GetColIndex("Status") != -1)
								{
									instance.PutValue("Status", ds.GetString(i, "Status", false));
								}

							}
						}
					}
					bCommit = true;
				}
				finally
				{
					Cntx.EndTransaction(bCommit);
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		#region private methods

		/// <summary>
		/// Throws when the global is missing or empty. The class name of the first reference
		/// chooses the columns, so all references are treated as that class. For a class not
		/// handled below, ds keeps its previous value.
		/// </summary>
		private void CreateBusinessSupportDataSet(IAlfaView aView)
		{
			ITMapDef MapDef = ITMapDef.CreateMapDef(this.Cntx);

			AlfaRefArray arr = (AlfaRefArray)aView.Globals["BSP_References"];
			if (arr == null)
				throw new QuanoLix.AlfaSolutionException(SolTr.Translate("The global variable BSP_References does not exist."));

			if (arr.Count == 0)
				throw new QuanoLix.AlfaSolutionException(SolTr.Translate("No business supports have been selected."));

			string sClassName = Cntx.GetClassName(arr[0]);

			string ps = "", sCaption = "";

			// ps names the status-like column, and sCaption is its header. SolutionBusinessSupport
			// has none, and StrategicBusinessSupport has no date columns.
			if (sClassName == "BusinessSupport")
			{
				string sProperties = "StartDate,EndDate,ObjectState";
				if (MapDef.Relevance.IsActive) sProperties += ",Relevance";

				this.ds = Cntx.GetDataSet(arr, sProperties, "");

				ps = "ObjectState";
				sCaption = SolTr.Translate("Object State");
			}
			else
			if (sClassName == "TacticalBusinessSupport")
			{
				string sProperties = "StartDate,EndDate,Status";
				if (MapDef.Relevance.IsActive) sProperties += ",Relevance";

				this.ds = Cntx.GetDataSet(arr, sProperties, "");

				ps = "Status";
				sCaption = SolTr.Translate("Status");
			}
			else if (sClassName == "SolutionBusinessSupport")
			{
				string sProperties = "StartDate,EndDate";
				if (MapDef.Relevance.IsActive) sProperties += ",Relevance";

				this.ds = Cntx.GetDataSet(arr, sProperties, "");

				ps = "";
			}
			else if (sClassName == "StrategicBusinessSupport")
			{
				string sProperties = "Status";
				if (MapDef.Relevance.IsActive) sProperties += ",Relevance";

				this.ds = Cntx.GetDataSet(arr, sProperties, "");

				ps = "Status";
				sCaption = SolTr.Translate("Status");
			}

			if (this.ds == null) return;

			this.ds.TranslateEnumValues("Status,ObjectState,Relevance");

			// Inserting Name at index 0 shifts every other column, which is why later code finds
			// columns by name through GetColIndex.
			this.ds.InsertColumn(0, "Name", AlfaValueType.Picture, false);

			AlfaRefImageArray caps = BusinessSupportManager.GetBusinessSupportCaptions(this.Cntx, arr, sClassName);
			for (int i = 0; i < this.ds.Count; i++)
			{
				// Captions are matched by reference; a reference with no caption leaves its Name
				// cell empty.
				int pos = caps.IndexOf(this.ds[i].Reference);
				if (pos != -1) this.ds.SetValue(i, "Name", caps[pos].Image);

				// Rows are display-only. The rights for each row are stored on it for the button
				// and exit handlers, and rows without Edit rights are drawn in dark gray. If the
				// rights lookup fails, the exception is swallowed and the row keeps the Rights
				// value it already had.
				this.ds[i].IsSelectable = false;
				try
				{
					AccessRights access = this.Cntx.RightsManager.GetInstanceRights(this.ds[i].Reference);
					this.ds[i].Rights = access;
					if ((access & AccessRights.Edit) == 0)
					{
						ds[i].RowInfo = new AlfaDataSetRowInfo(Color.DarkGray);
					}
				}
				catch {}
			}

			this.ds.Info = new AlfaDataSetInfo();
			// The Name column is given a width of 60, while the other columns get 10.
			this.ds.Info.CreateColInfo(this.Cntx.GetClassCaption(arr[0].ClassId), this.ds.GetColIndex("Name"), 60);

			int iCol = this.ds.GetColIndex("StartDate");
			if (iCol != -1) this.ds.Info.CreateColInfo(SolTr.Translate("Start Date"), iCol, 10);

			iCol = this.ds.GetColIndex("EndDate");
			if (iCol != -1) this.ds.Info.CreateColInfo(SolTr.Translate("End Date"), iCol, 10);

			// ps is empty for SolutionBusinessSupport, so no status column info is created.
			if (ps != "") this.ds.Info.CreateColInfo(sCaption, this.ds.GetColIndex(ps), 10);

			// This matches the Relevance column added only when Relevance is active.
			if (MapDef.Relevance.IsActive) this.ds.Info.CreateColInfo(SolTr.Translate("Relevance"), this.ds.GetColIndex("Relevance"), 10);
		}

		#endregion
	}
}
