/*
 * Lets the user review and change the object state of the information flows and business supports
 * linked to the edited object. OnEnterView must run first: it loads the edited instance into
 * appInst and builds the shared data sets dsIF and dsBS. The two presentation callbacks set which
 * states the ObjectState column may take, based on the edited object's own state, and may rewrite
 * row states. The button copies the object's state into every row. OnExitView then writes the
 * ObjectState of each row flagged Changed back to its instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
/// <summary>
/// Summary description for APP_StateEditorHandler.
/// </summary>
[AlfaClass("EditorHandler")]
public class APP_StateEditorHandler : ArtifactEditorHandler
{
	/// <summary>
	/// Edited instance. Every later callback reads its current ObjectState from here.
	/// </summary>
	private AlfaInstance appInst;
	/// <summary>
	/// Information flow rows built by CreateIFDataSet. Stays null for OrgaUnit. A row's Changed
	/// flag decides whether OnExitView persists it.
	/// </summary>
	private AlfaDataSet dsIF;
	/// <summary>
	/// Business support rows. Only loaded for Application and OrgaUnit, otherwise null.
	/// </summary>
	private AlfaDataSet dsBS;

	public APP_StateEditorHandler()
	{
	}

	[AlfaMethod("EditorHandler", "OnEnterView")]
	public override void OnEnterView(IAlfaView aView)
	{
		try
		{
			CreateObjectStateControlHint(aView);

			appInst = Cntx.GetInstance(aView.BaseReference);

			string clsName = Cntx.GetClassName(aView.BaseReference);
			// False only for OrgaUnit, so dsIF is never built for that class.
			if (HasInformationFlows(clsName))
			{
				CreateIFDataSet(clsName, appInst.Reference);
			}

			if (HasBusinessSupports(clsName))
			{
				dsBS = BusinessSupportManager.GetObjectBusinessSupportDataSet(Cntx, aView.BaseReference);
				// Sort keys are all columns, so rows order by the first column, then the next, and
				// so on.
				dsBS.SortColumns.Set(dsBS.Columns);
				dsBS.Sort();
			}
		}
		catch (Exception ex)
		{
			aView.ErrorState.Set(ex, AppError.None);
		}
	}

	/// <summary>
	/// Chooses the editing rule for the flows' ObjectState column from the edited object's state.
	/// Retired locks the column and forces every row to retired. Plan removes the active state from
	/// the choices and turns active rows into plan. Any other state offers the full list and leaves
	/// rows untouched.
	/// </summary>
	[AlfaMethod("EditorHandler", "OnGetPresentationData")]
	public void OnGetInformationFlows(AlfaPresentationDataSet anObject)
	{
		try
		{
			int propIndex = dsIF.Columns.IndexOf("ObjectState");
			AlfaDataSetColInfo colInfo = dsIF.Info.GetColInfo(propIndex);
			// With no column info for ObjectState, the method returns without assigning a data set
			// to the presentation.
			if (colInfo == null)
			{
				return;
			}

			AlfaStrArray stateNames = ObjectStateManager.GetStateNames(Cntx);
			string curState = Cntx.GetStrValue(appInst, "ObjectState");
			string activeState = ObjectStateManager.GetActiveStateName(Cntx);
			string retiredState = ObjectStateManager.GetRetiredStateName(Cntx);
			string planState = ObjectStateManager.GetPlanStateName(Cntx);

			if (curState == retiredState)
			{
				// Rows are set to retired and flagged Changed when the grid is presented, so
				// leaving with bRes true saves them even if the user never touched them.
				colInfo.ReadOnly = true;
				colInfo.Range = null;

				for (int i = 0; i < dsIF.Count; i++)
				{
				    if (dsIF.GetString(i, "ObjectState") != retiredState)
					{
						AlfaStrValue stateVal = new AlfaStrValue(
							retiredState,
							Tr.TranslateMM(retiredState));
						dsIF.SetValue(i, "ObjectState", stateVal);
						dsIF[i].Changed = true;
					}
				}
				anObject.DataSet = dsIF;
				return;
			}
			else if (curState == planState)
			{
				// The state list is fetched fresh on each call, so removing the active state here
				// does not affect later calls.
				colInfo.ReadOnly = false;
				// cant change from 'Plan' to 'Active'
				stateNames.Remove(activeState);
				// choose from 'Plan' or 'Phase Out'
				colInfo.Range = Cntx.CreateStringDataSet(stateNames, false, false, false);
				CommonUtil.TranslateMMDataSet(colInfo.Range);

				for (int i = 0; i < dsIF.Count; i++)
				{
				    if (dsIF.GetString(i, "ObjectState") == activeState)
					{
						AlfaStrValue stateVal = new AlfaStrValue(
							planState,
							Tr.TranslateMM(planState));
						dsIF.SetValue(i, "ObjectState", stateVal);
						dsIF[i].Changed = true;
					}
				}
				anObject.DataSet = dsIF;
				return;
			}
			{
				// Reached for any state other than retired or plan, including the active one.
				colInfo.ReadOnly = false;
				// choose from 'Plan', 'Phase Out' or 'Retired'
				colInfo.Range = Cntx.CreateStringDataSet(stateNames, false, false, false);
				CommonUtil.TranslateMMDataSet(colInfo.Range);

				anObject.DataSet = dsIF;
				return;
			}
		}
		catch (Exception ex)
		{
			// The exception text is also shown in the caption bar.
			anObject.ErrorState.Set(ex, AppError.None);
			anObject.CaptionBarString = ex.Message;
		}
	}

	/// <summary>
	/// Same three-way rule as OnGetInformationFlows, applied to dsBS.
	/// </summary>
	[AlfaMethod("EditorHandler", "OnGetPresentationData")]
	public void OnGetBusinessSupport(AlfaPresentationDataSet anObject)
	{
		try
		{
			int propIndex = dsBS.Columns.IndexOf("ObjectState");
			AlfaDataSetColInfo colInfo = dsBS.Info.GetColInfo(propIndex);
			if (colInfo == null)
			{
				return;
			}

			AlfaStrArray stateNames = ObjectStateManager.GetStateNames(Cntx);
			string curState = Cntx.GetStrValue(appInst, "ObjectState");
			string activeState = ObjectStateManager.GetActiveStateName(Cntx);
			string retiredState = ObjectStateManager.GetRetiredStateName(Cntx);
			string planState = ObjectStateManager.GetPlanStateName(Cntx);

			if (curState == retiredState)
			{
				colInfo.ReadOnly = true;
				colInfo.Range = null;

				for (int i = 0; i < dsBS.Count; i++)
				{
				    if (dsBS.GetString(i, "ObjectState") != retiredState)
					{
						AlfaStrValue stateVal = new AlfaStrValue(
							retiredState,
							Tr.TranslateMM(retiredState));
						dsBS.SetValue(i, "ObjectState", stateVal);
						dsBS[i].Changed = true;
					}
				}
				anObject.DataSet = dsBS;
				return;
			}
			else if (curState == planState)
			{
				// cant change from 'Plan' to 'Active'
				stateNames.Remove(activeState);
				// Rows already in the active state are turned into plan rows below, matching the
				// narrowed choice list.
				colInfo.ReadOnly = false;
				// choose from 'Plan' or 'Phase Out'
				colInfo.Range = Cntx.CreateStringDataSet(stateNames, false, false, false);
				CommonUtil.TranslateMMDataSet(colInfo.Range);

				for (int i = 0; i < dsBS.Count; i++)
				{
				    if (dsBS.GetString(i, "ObjectState") == activeState)
					{
						AlfaStrValue stateVal = new AlfaStrValue(
							planState,
							Tr.TranslateMM(planState));
						dsBS.SetValue(i, "ObjectState", stateVal);
						dsBS[i].Changed = true;
					}
				}
				anObject.DataSet = dsBS;
				return;
			}
			{
				colInfo.ReadOnly = false;
				// choose from 'Plan', 'Phase Out' or 'Retired'
				colInfo.Range = Cntx.CreateStringDataSet(stateNames, false, false, false);
				CommonUtil.TranslateMMDataSet(colInfo.Range);

				anObject.DataSet = dsBS;
				return;
			}
		}
		catch (Exception ex)
		{
			anObject.ErrorState.Set(ex, AppError.None);
			anObject.CaptionBarString = ex.Message;
		}
	}

	/// <summary>
	/// Only edits rows in memory: rows whose state differs from the object's state are overwritten
	/// and flagged Changed. Nothing is stored until OnExitView runs with bRes true. Null or empty
	/// data sets are skipped.
	/// </summary>
	[AlfaMethod("EditorHandler", "OnButtonClick")]
	public void OnPropagateState(IAlfaView aView, IAlfaControl aBtn)
	{
		try
		{
			string appState = Cntx.GetStrValue(appInst, "ObjectState");
			AlfaStrValue stateVal = new AlfaStrValue(appState, Tr.TranslateMM(appState));

			if (!AlfaDataSet.IsNullOrEmpty(dsIF))
			{
				for (int i = 0; i < dsIF.Count; i++)
				{
				    if (dsIF.GetString(i, "ObjectState") != appState)
					{
						dsIF.SetValue(i, "ObjectState", stateVal);
						dsIF[i].Changed = true;
					}
				}
			}

			if (!AlfaDataSet.IsNullOrEmpty(dsBS))
			{
				for (int i = 0; i < dsBS.Count; i++)
				{
				    if (dsBS.GetString(i, "ObjectState") != appState)
					{
						dsBS.SetValue(i, "ObjectState", stateVal);
						dsBS[i].Changed = true;
					}
				}			
			}
		}
		catch (Exception ex)
		{
			aView.ErrorState.Set(ex, AppError.None);
		}
	}

	[AlfaMethod("EditorHandler", "OnExitView")]
	public override void OnExitView(IAlfaView aView, bool bRes)
	{
		// A false bRes leaves the view without storing any row changes. Unlike OnEnterView's
		// counterpart in other handlers, no base call is made here.
		if (!bRes)
		{
			return;
		}

		try
		{
			if (!AlfaDataSet.IsNullOrEmpty(dsIF))
			{
				for (int i = 0; i < dsIF.Count; i++)
				{
					if (dsIF[i].Changed)
					{
						// Only ObjectState is written. A row whose instance cannot be obtained for
						// update is skipped silently.
						AlfaInstance ifInst = Cntx.GetInstanceForUpdate(dsIF[i].Reference);
						if (ifInst != null)
						{
							Cntx.PutValue(ifInst, "ObjectState", dsIF.GetString(i, "ObjectState"));
						}
					}
				}
			}

			if (!AlfaDataSet.IsNullOrEmpty(dsBS))
			{
				for (int i = 0; i < dsBS.Count; i++)
				{
					if (dsBS[i].Changed)
					{
						AlfaInstance bsInst = Cntx.GetInstanceForUpdate(dsBS[i].Reference);
						if (bsInst != null)
						{
							Cntx.PutValue(bsInst, "ObjectState", dsBS.GetString(i, "ObjectState"));
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			aView.ErrorState.Set(ex, AppError.None);
		}
	}

	private bool HasInformationFlows(string aClassName)
	{
		if (aClassName == "OrgaUnit")
		{
			return false;
		}

		return true;
	}

	private bool HasBusinessSupports(string aClassName)
	{
		// Only these two classes have business supports loaded.
		if (aClassName == "Application" || 
			aClassName == "OrgaUnit")
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Builds dsIF from four queries. Each returns flows that start or end at the edited object,
	/// with the source and target restricted to this class or Peripheral. The results are merged
	/// and duplicate rows collapsed. Flows where the object itself is an interface system are
	/// added, then display columns and column info are created.
	/// </summary>
	private void CreateIFDataSet(string aClassName, AlfaReference anAppRef)
	{
		// interfaces and the source / target are of different types (App / IntSys) etc.
		AlfaSql sql = new AlfaSql(
			"InformationFlow", 
			"App1.Name,App1.Version,App2.Name,App2.Version,InformationFlow.NameSuffix,InformationFlow.ObjectState,InformationFlow.StartDate,InformationFlow.EndDate,InterfaceSystem.System", 
			"");
		// App1 is the source owner and App2 the target owner. The left join keeps flows that have
		// no InterfaceSystem row.
		sql.Join = 
			String.Format("INNERJOIN {0} AS App1 ON InformationFlow.FromOwner = App1.REFSTR", aClassName) +
			"\r\n" +
			String.Format("INNERJOIN {0} AS App2 ON InformationFlow.ToOwner = App2.REFSTR", aClassName) +
			" " +
			"LEFTJOIN InterfaceSystem ON InterfaceSystem.InformationFlow = InformationFlow.REFSTR";
		// Keeps a flow if it leaves from or arrives at the edited object and its InterfaceSystem
		// type is null, or it has no InterfaceSystem at all.
		sql.Where = 
			String.Format("(AND (OR InformationFlow.FromOwner = '{0}' InformationFlow.ToOwner = '{0}') InterfaceSystem.InterfaceType IS NULL )", anAppRef);

		dsIF = Cntx.GetDataSet(sql);

		sql = new AlfaSql(
			"InformationFlow", 
			"App1.Name,App1.Version,App2.Name,App2.Version,InformationFlow.NameSuffix,,InformationFlow.ObjectState,InformationFlow.StartDate,InformationFlow.EndDate,InterfaceSystem.System", 
			"");
		sql.Join =
			String.Format("INNERJOIN {0} AS App1 ON InformationFlow.FromOwner = App1.REFSTR", aClassName) +
			"\r\n" +
			"INNERJOIN Peripheral AS App2 ON InformationFlow.ToOwner = App2.REFSTR" +
			" " +
			"LEFTJOIN InterfaceSystem ON InterfaceSystem.InformationFlow = InformationFlow.REFSTR";
		sql.Where =
			String.Format("(AND (OR InformationFlow.FromOwner = '{0}' InformationFlow.ToOwner = '{0}') InterfaceSystem.InterfaceType IS NULL )", anAppRef);

		AlfaDataSet peripheralDS = Cntx.GetDataSet(sql);
		dsIF.AddDataSet(peripheralDS, false);

		sql = new AlfaSql(
			"InformationFlow", 
			"App1.Name,App1.Version,App2.Name,App2.Version,InformationFlow.NameSuffix,,InformationFlow.ObjectState,InformationFlow.StartDate,InformationFlow.EndDate,InterfaceSystem.System", 
			"");
		sql.Join =
			"INNERJOIN Peripheral AS App1 ON InformationFlow.FromOwner = App1.REFSTR" +
			"\r\n" +
			String.Format("INNERJOIN {0} AS App2 ON InformationFlow.ToOwner = App2.REFSTR", aClassName) +
			" " +
			"LEFTJOIN InterfaceSystem ON InterfaceSystem.InformationFlow = InformationFlow.REFSTR";

		sql.Where =
			String.Format("(AND (OR InformationFlow.FromOwner = '{0}' InformationFlow.ToOwner = '{0}') InterfaceSystem.InterfaceType IS NULL )", anAppRef);

		peripheralDS = Cntx.GetDataSet(sql);
		dsIF.AddDataSet(peripheralDS, false);

		sql = new AlfaSql(
			"InformationFlow", 
			"App1.Name,App1.Version,App2.Name,App2.Version,InformationFlow.NameSuffix,,InformationFlow.ObjectState,InformationFlow.StartDate,InformationFlow.EndDate,InterfaceSystem.System", 
			"");
		sql.Join =
			"INNERJOIN Peripheral AS App1 ON InformationFlow.FromOwner = App1.REFSTR" +
			"\r\n" +
			String.Format("INNERJOIN {0} AS App2 ON InformationFlow.ToOwner = App2.REFSTR", aClassName) +
			" " +
			"LEFTJOIN InterfaceSystem ON InterfaceSystem.InformationFlow = InformationFlow.REFSTR";

		sql.Where =
			String.Format("(AND (OR InformationFlow.FromOwner = '{0}' InformationFlow.ToOwner = '{0}') InterfaceSystem.InterfaceType IS NULL )", anAppRef);

		peripheralDS = Cntx.GetDataSet(sql);
		dsIF.AddDataSet(peripheralDS, false);

		dsIF.AddColumn("ISys", AlfaValueType.ReferenceArray, false);
		int sysIndex = dsIF.GetColIndex("ISys");
		RefHashArray allObjs = new RefHashArray();
		Dictionary<AlfaReference, AlfaDataSetRow> rowsHash = new Dictionary<AlfaReference, AlfaDataSetRow>();

		// The left join yields one row per interface system, so one flow can appear several times.
		// Iterating backwards lets RemoveAt skip no unvisited row. The highest-index row of each
		// flow is kept and collects every system in ISys. For example, flow F at rows 3 (S1) and 5
		// (S2): i=5 keeps row 5 with {S2}, and i=3 removes row 3 and adds S1.
		for (int i = dsIF.Count - 1; i >= 0; i--)
		{
			AlfaReference ifRef = dsIF[i].Reference;
			AlfaReference intfRef = dsIF.GetReference(i, "InterfaceSystem.System");
			AlfaDataSetRow nRow;
			if (!rowsHash.TryGetValue(ifRef, out nRow))
			{
				nRow = dsIF[i];
				rowsHash.Add(ifRef, nRow);
			}
			else
			{
				dsIF.Rows.RemoveAt(i);
			}
			if (!intfRef.IsEmpty)
			{
				allObjs.Adjoin(intfRef);
				(nRow[sysIndex] as AlfaRefCValue).Adjoin(intfRef);
			}
		}

		// Merges name and version into App1.Name with " v." between them.
		dsIF.JoinColumns("App1.Name,App1.Version", "App1.Name", " v.");
		dsIF.JoinColumns("App2.Name,App2.Version", "App2.Name", " v.");

		// Prefixes are dropped so these columns carry the same names as the renamed columns of
		// isFlows appended below.
		dsIF.RenameColumn("InformationFlow.NameSuffix", "NameSuffix");
		dsIF.RenameColumn("InformationFlow.ObjectState", "ObjectState");
		dsIF.RenameColumn("InformationFlow.StartDate", "StartDate");
		dsIF.RenameColumn("InformationFlow.EndDate", "EndDate");

		// Must run before the next line: it adds the owners and systems of those flows to allObjs,
		// which is then queried for display names.
		AlfaDataSet isFlows = GetInterfaceSystemFlows(appInst.Reference, allObjs);
		AlfaDataSet intfSys = Cntx.GetDataSetEx(allObjs.RefArray, "Name,Version", "");
		// Maps each reference to "Name v.Version", or to Name alone when the version is empty.
		Dictionary<AlfaReference, string> sysHash = new Dictionary<AlfaReference, string>();
		for (int i = 0; i < intfSys.Count; i++)
		{
			AlfaReference nRef = intfSys[i].Reference;
			string name = intfSys.GetString(i, "Name");
			string version = intfSys.GetString(i, "Version");
			if (!String.IsNullOrEmpty(version))
			{
				name += " v." + version;
			}
			sysHash.Add(nRef, name);
		}
		if (!AlfaDataSet.IsNullOrEmpty(isFlows))
		{
			// Both columns are inserted at index 0, so App2.Name ends up before App1.Name. Owner
			// references are then replaced by their display names.
			isFlows.InsertColumn(0, "App1.Name", AlfaValueType.String, false);
			isFlows.InsertColumn(0, "App2.Name", AlfaValueType.String, false);
			for (int i = 0; i < isFlows.Count; i++)
			{
				AlfaReference nRef = isFlows.GetReference(i, "InformationFlow.FromOwner");
				string nName;
				if (sysHash.TryGetValue(nRef, out nName))
				{
					isFlows.SetValue(i, "App1.Name", nName);
				}
				nRef = isFlows.GetReference(i, "InformationFlow.ToOwner");
				if (sysHash.TryGetValue(nRef, out nName))
				{
					isFlows.SetValue(i, "App2.Name", nName);
				}
			}
			isFlows.RemoveColumn("InformationFlow.FromOwner");
			isFlows.RemoveColumn("InformationFlow.ToOwner");
			isFlows.RenameColumn("InformationFlow.NameSuffix", "NameSuffix");
			isFlows.RenameColumn("InformationFlow.ObjectState", "ObjectState");
			isFlows.RenameColumn("InformationFlow.StartDate", "StartDate");
			isFlows.RenameColumn("InformationFlow.EndDate", "EndDate");
			dsIF.AddDataSet(isFlows, false);
		}

		// Lists a row's interface systems by name. The edited object's own name comes first, the
		// others follow sorted, joined by ", ". For example, ISys {B, edited X, A} gives "X, A,
		// B". References missing from sysHash are left out.
		dsIF.AddColumn("ISysName", AlfaValueType.String, false);
		for (int i = 0; i < dsIF.Count; i++)
		{
			AlfaRefArray isRefs = dsIF.GetRefArray(i, "ISys");
			if (isRefs.Count > 0)
			{
				string appName = "";
				AlfaStrArray sysName = new AlfaStrArray();
				foreach (AlfaReference sRef in isRefs)
				{
					string nName;
					if (sysHash.TryGetValue(sRef, out nName))
					{
						if (sRef.Equals(anAppRef))
						{
							appName = nName;
						}
						else
						{
							sysName.Adjoin(nName);
						}
					}
				}
				sysName.Sort();
				if (appName != "")
				{
					sysName.Insert(0, appName);
				}
				dsIF.SetValue(i, "ISysName", sysName.ToDelimeterString(", "));
			}
		}

		dsIF.SortColumns.Set(dsIF.Columns);
		dsIF.SortByColumn(dsIF.Columns[0]);

		// Only Object State gets false as the last argument. Both presentation callbacks look up
		// this column info by index and set its ReadOnly and Range.
		dsIF.Info = new AlfaDataSetInfo();
		dsIF.Info.CreateColInfo(SolTr.Translate("From (Source)"), dsIF.Columns.IndexOf("App1.Name"), 20, true);
		dsIF.Info.CreateColInfo(SolTr.Translate("To (Target)"), dsIF.Columns.IndexOf("App2.Name"), 20, true);
		dsIF.Info.CreateColInfo(SolTr.Translate("Interface Systems"), dsIF.Columns.IndexOf("ISysName"), 20, true);
		dsIF.Info.CreateColInfo(SolTr.Translate("Suffix"), dsIF.Columns.IndexOf("NameSuffix"), 20, true);
		dsIF.Info.CreateColInfo(SolTr.Translate("Object State"), dsIF.Columns.IndexOf("ObjectState"), 20, false);
		dsIF.Info.CreateColInfo(SolTr.Translate("Start Date"), dsIF.Columns.IndexOf("StartDate"), 20, true);
		dsIF.Info.CreateColInfo(SolTr.Translate("End Date"), dsIF.Columns.IndexOf("EndDate"), 20, true);
	}

	/// <summary>
	/// Returns flows in which anAppRef is the System of an InterfaceSystem with null type, or null
	/// if there are none. It adds every flow's owners and systems to objs. It also fills an ISys
	/// column with all systems attached to each flow.
	/// </summary>
	private AlfaDataSet GetInterfaceSystemFlows(AlfaReference anAppRef, RefHashArray objs)
	{
		AlfaSql sql = new AlfaSql(
			"InformationFlow", 
			"InformationFlow.FromOwner,InformationFlow.ToOwner,InformationFlow.NameSuffix,InformationFlow.ObjectState,InformationFlow.StartDate,InformationFlow.EndDate,InterfaceSystem.System", 
			"");
		sql.Join =
			"INNERJOIN InterfaceSystem ON InterfaceSystem.InformationFlow = InformationFlow.REFSTR";
		sql.Where =
			"(AND InterfaceSystem.InterfaceType IS NULL InterfaceSystem.System = " + anAppRef.ToSqlString() + " )";

		AlfaDataSet isFlows = Cntx.GetDataSet(sql);
		if(AlfaDataSet.IsNullOrEmpty(isFlows))
		{
			return null;
		}

		// collect all objs
		for (int i = 0; i < isFlows.Count; i++)
		{
			AlfaReference fromRef = isFlows.GetReference(i, "InformationFlow.FromOwner");
			AlfaReference toRef = isFlows.GetReference(i, "InformationFlow.ToOwner");
			AlfaReference sysRef = isFlows.GetReference(i, "InterfaceSystem.System");
			objs.Adjoin(fromRef);
			objs.Adjoin(toRef);
			objs.Adjoin(sysRef);
		}

		AlfaRefArray isFlowRefs = isFlows.GetRowsReferences();
		Dictionary<AlfaReference, AlfaRefArray> flowIntfHash = new Dictionary<AlfaReference, AlfaRefArray>();

		// avoid too big where clause
		int anStep = 1000;
		// Flow references are queried in blocks of anStep to keep the IN list bounded. For
		// example, 2500 references give blocks 0–999, 1000–1999 and 2000–2499.
		int i0 = 0;
		while (i0 < isFlowRefs.Count)
		{
			// get multiple ref arrays
			AlfaRefArray partIFRefs = new AlfaRefArray();
			for (int i = i0; i < isFlowRefs.Count && i < i0 + anStep; i++)
			{
				partIFRefs.Add(isFlowRefs[i]);
			}

			// get 'System' interfaces for all information flows in question
			sql = new AlfaSql("InterfaceSystem", "InformationFlow,System", "");
			sql.Where =
				"InformationFlow IN " + partIFRefs.ToString_AQL();

			AlfaDataSet nIntSys = Cntx.GetDataSet(sql);

			for (int i2 = 0; i2 < nIntSys.Count; i2++)
			{
				AlfaReference flowRef = nIntSys.GetReference(i2, "InformationFlow");
				AlfaReference sysRef = nIntSys.GetReference(i2, "System");
				AlfaRefArray sysRefArr;
				// An entry is created even when the system reference is empty, so such a flow gets
				// an empty ISys array.
				if (!flowIntfHash.TryGetValue(flowRef, out sysRefArr))
				{
					sysRefArr = new AlfaRefArray();
					flowIntfHash.Add(flowRef, sysRefArr);
				}
				if (!sysRef.IsEmpty)
				{
					objs.Adjoin(sysRef);
					sysRefArr.Add(sysRef);
				}
			}

			i0 = i0 + anStep;
		}

		isFlows.AddColumn("ISys", AlfaValueType.ReferenceArray, false);
		int sysIndx = isFlows.GetColIndex("ISys");

		for (int i = 0; i < isFlows.Count; i++)
		{
			AlfaReference flowRef = isFlows[i].Reference;
			AlfaRefArray sysRefArr;
			if (flowIntfHash.TryGetValue(flowRef, out sysRefArr))
			{
				// Flows with no InterfaceSystem rows in the lookup keep ISys unset.
				isFlows[i][sysIndx].Set(sysRefArr);
			}
		}

		return isFlows;
	}
}
}
