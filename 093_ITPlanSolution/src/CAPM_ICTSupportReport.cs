/*
 * Fills a table that lists, for each capability in Globals["Capabilities"], the organizations
 * owning ICT objects that serve the capability's functions. Under each organization it lists those
 * ICT objects with a count of services and of business support entries. One CapabilityUsage is set
 * up for all aspects at the context's date and application state and is computed once. Its service
 * rows are then filtered per capability into a temporary data set, sorted, and folded into heading
 * and detail rows of the result. The computed usage is kept in a field so that OnBeforeNavigate
 * can pass it to the next view through Globals.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class CAPM_ICTSupportReport : AlfaExecutable
	{
		/// <summary>
		/// Holds the usage from the last OnGetData call that got past the capability check; it is
		/// null until then.
		/// </summary>
		private CapabilityUsage capUsage;

		public CAPM_ICTSupportReport()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				string appState = Cntx.GetStrValue(anObject.ContextReference, "ApplicationState");
				DateTime thisYear = Cntx.GetDateTimeValue(anObject.ContextReference, "Date");
                if (thisYear == DateTime.MinValue)
                {
                    thisYear = DateTime.Today;
                }
                ((PageableDataSetBasedPO)anObject).DataSet = (AlfaDataSet)null;
				// The data set was cleared above, so an absent capability list leaves the view
				// empty.
				AlfaRefArray capRefs = (AlfaRefArray)anObject.Globals["Capabilities"];
				if (capRefs == null)
				{
					return;
				}
                capUsage = new CapabilityUsage(Cntx);
                capUsage.ConsiderApplications = true;
                capUsage.ConsiderFunctions = true;
                capUsage.ConsiderICTObjects = true;
                capUsage.ConsiderServices = true;
				capUsage.ConsiderOrgaUnits = true;
                capUsage.ConsiderBusinessSupport = true;
                capUsage.AppDate = thisYear;
                capUsage.BusinessSupportDate = thisYear;
                capUsage.AppState = appState;
				capUsage.Create(capRefs);

				// Capabilities are read ordered by LevelIDNum, which is then dropped, and LevelID
				// is merged into Name so the capability cell shows both.
				AlfaDataSet capDataSet = Cntx.GetDataSet(capRefs, "LevelIDNum,LevelID,Name", "LevelIDNum");
				capDataSet.RemoveColumn("LevelIDNum");
				capDataSet.JoinColumns("LevelID,Name", "Name");
				AlfaDataSet result = Cntx.CreateDataSet("", "");
				result.AddColumn("Capability", AlfaValueType.String);
				result.AddColumn("Organization", AlfaValueType.String);
				result.AddColumn("ICTObject", AlfaValueType.String);
				result.AddColumn("Function", AlfaValueType.String);
				result.AddColumn("Application", AlfaValueType.Reference);
				result.AddColumn("ServCount", AlfaValueType.Integer);
				result.AddColumn("BSPCount", AlfaValueType.Integer);
				result.Info = new AlfaDataSetInfo();
				result.Info.ShowRowNumbers = false;
				result.Info.CreateColInfo(SolTr.Translate("Business Capability"), result.GetColIndex("Capability"), 25);
				result.Info.CreateColInfo(SolTr.Translate("Organization"), result.GetColIndex("Organization"), 25);
				result.Info.CreateColInfo(SolTr.Translate("ICT Object"), result.GetColIndex("ICTObject"), 25);
				result.Info.CreateColInfo(SolTr.Translate("Business Services"), result.GetColIndex("ServCount"), 10);
				result.Info.CreateColInfo(SolTr.Translate("Business Support"), result.GetColIndex("BSPCount"), 10);
				// Without service data the result keeps its columns but gets no rows.
				if (capUsage.ServiceDataSet != null) {
					int i2 = 0;
					while (i2 < capDataSet.Count) {
						// Each capability starts with its own row holding only the capability
						// name.
						result.AddEmptyRow(capDataSet[i2].Reference);
						result.PutValue(result.Count - 1, "Capability", capDataSet.GetString(i2, "Name"));
						// Temporary per-capability table; its OrgaRef, ICTORef and FunRef columns
						// carry the references the grouping loop below compares.
						AlfaDataSet subData = Cntx.CreateDataSet("", "");
						subData.AddColumn("Organization", AlfaValueType.String, true);
						subData.AddColumn("ICTObject", AlfaValueType.String, true);
						subData.AddColumn("Function", AlfaValueType.String, true);
						subData.AddColumn("Application", AlfaValueType.Reference, true);
						subData.AddColumn("OrgaRef", AlfaValueType.Reference, false);
						subData.AddColumn("ICTORef", AlfaValueType.Reference, false);
						subData.AddColumn("FunRef", AlfaValueType.Reference, false);
						for (int j = 0; j < capUsage.ServiceDataSet.Count; j++) {
							AlfaReference actFunRef = capUsage.ServiceDataSet.GetReference(j, "Function");
							// A service row is kept when its function maps to the current
							// capability and it has both an ICT object and an ICT object owner.
							if (capUsage.GetFunctionCapability(actFunRef).Equals(capDataSet[i2].Reference)) {
								AlfaReference actICTORef = capUsage.ServiceDataSet.GetReference(j, "ICTObject");
								if (!actICTORef.IsEmpty) {
									AlfaReference actOrgRef = capUsage.ServiceDataSet.GetReference(j, "ICTObjectOwner");
									if (!actOrgRef.IsEmpty) {
										subData.AddEmptyRow(capUsage.ServiceDataSet[j].Reference);
										subData.PutValue(subData.Count - 1, "Organization", capUsage.GetOrgaUnit(actOrgRef));
										subData.PutValue(subData.Count - 1, "ICTObject", capUsage.GetICTObject(actICTORef));
										subData.PutValue(subData.Count - 1, "Function", capUsage.ServiceDataSet.GetString(j, "FunctionName"));
										subData.PutValue(subData.Count - 1, "Application", capUsage.ServiceDataSet.GetReference(j, "Provider"));
										subData.PutValue(subData.Count - 1, "OrgaRef", actOrgRef);
										subData.PutValue(subData.Count - 1, "ICTORef", actICTORef);
										subData.PutValue(subData.Count - 1, "FunRef", actFunRef);
									}
								}
							}
						}
						// The loop below opens a new organization or ICT object row only when the
						// reference differs from the previous row, so rows of the same
						// organization and ICT object must be adjacent or the same heading is
						// emitted again.
						subData.Sort();
						// Both trackers are reset per capability, so each capability's block
						// starts its own headings.
						AlfaDataSetRow lastOrgRow = null;
						AlfaDataSetRow lastORow = null;
						int sCounter = 0;
						int bsCounter = 0;
						AlfaRefArray bSupport = new AlfaRefArray();
						for (int m = 0; m < subData.Count; m++) {
							AlfaReference actOrgRef = subData.GetReference(m, "OrgaRef");
							AlfaReference actORef = subData.GetReference(m, "ICTORef");
							AlfaReference actFRef = subData.GetReference(m, "FunRef");
							subData.GetString(m, "Function");

							// An organization row is added whenever the owner reference changes
							// from the previous row.
							if (lastOrgRow == null || !lastOrgRow.Reference.Equals(actOrgRef)) {
								lastOrgRow = result.AddEmptyRow(actOrgRef);
								lastOrgRow[result.GetColIndex("Organization")].Set(subData.GetString(m, "Organization"));
							}
							// A change of ICT object starts a new detail row and resets both
							// counters and the business support list.
							if (lastORow == null || !lastORow.Reference.Equals(actORef)) {
								sCounter = 0;
								bsCounter = 0;
								bSupport = new AlfaRefArray();
								lastORow = result.AddEmptyRow(actORef);
								lastORow[result.GetColIndex("ICTObject")].Set(subData.GetString(m, "ICTObject"));
							}
							// ServCount is rewritten on every row of the run, so it ends at the
							// run length; three consecutive rows for one ICT object leave 1, then
							// 2, then 3.
							sCounter++;
							lastORow[result.GetColIndex("ServCount")].Set(sCounter);
							// BSPCount is the size of bSupport after adding this function's
							// business support for the ICT object, recomputed on each row of the
							// run.
							bSupport.Adjoin(capUsage.GetICTFunctionBusinessSupport(actFRef, actORef));
							bsCounter = ((ArrayList)bSupport).Count;
							lastORow[result.GetColIndex("BSPCount")].Set(bsCounter);
						}
						i2++;
					}
				}
				((PageableDataSetBasedPO)anObject).DataSet = result;
			}
			catch (Exception ex)
			{
				Exception ex2 = ex;
				anObject.ErrorState.Set(ex2, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
		public void OnBeforeNavigate(AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo)
		{
			try
			{
				// Only the CapabilityUsage action passes the usage on;
				// CAPM_ICTObjectServiceUsageReport reads it and shows no data if it is null.
				if (anInfo.Name == "CapabilityUsage")
				{
					anObject.Globals["CapabilityUsage"] = (object)capUsage;
				}
			}
			catch (Exception ex)
			{
				Exception ex2 = ex;
				anObject.ErrorState.Set(ex2, AppError.Error);
			}
		}
	}
}
