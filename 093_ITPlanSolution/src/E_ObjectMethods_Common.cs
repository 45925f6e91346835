/*
 * Editor handlers for interface system records that belong to an information flow. The base
 * handler sets captions and display text on entry. It supplies three lookup lists that depend on
 * each other in this order: local component, technical services, technical operations. When the
 * local component changes, it removes the stored services and operations. The main handler
 * remembers the system found at entry; on a button click it clears the dependent links if the
 * system has changed since then. The sequence handler lists the flow from its source, through its
 * sorted interface systems, to its target. The user can move rows up or down, and a confirmed exit
 * rewrites each interface system's Predecessor and Successor to match the new order.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;
using System.Collections.Generic;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class ISystem_EditorHandler : AlfaExecutable
	{
		public ISystem_EditorHandler()
			: base()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public virtual void OnEnterView(IAlfaView aView)
		{
			try
			{
				IAlfaControl srvCtrl = aView.FindControl("Service");
				IAlfaControl sysCtrl = aView.FindControl("System");

				// An empty InterfaceType marks an ordinary interface, whose System control shows
				// the system's name and version. Source and Target reuse the System control to
				// show the interface type, and the view caption is set to that text.
				string iType = Cntx.GetStrValue(aView.BaseReference, "InterfaceType");

				if (iType == "")
				{
					if (srvCtrl != null && sysCtrl != null)
					{
						AlfaReference sysRef = Cntx.GetRefValue(aView.BaseReference, "System");
						AlfaDataSet ds_1 = Cntx.GetDataSet(sysRef, "Name,Version", "");

						if (ds_1.Count > 0)
						{
							string text = ds_1.GetCombinedString(0, "Name,Version", " ", true);
							sysCtrl.Data = text;
						}
					}
				}
				else if (iType == "Source")
				{
					if (sysCtrl != null)
					{
						sysCtrl.Caption = SolTr.Translate("Interface Type");
						sysCtrl.Data = SolTr.Translate("Source Interface");
						aView.Caption = sysCtrl.Data;
					}
				}
				else if (iType == "Target")
				{
					if (sysCtrl != null)
					{
						sysCtrl.Caption = SolTr.Translate("Interface Type");
						sysCtrl.Data = SolTr.Translate("Target Interface");
						aView.Caption = sysCtrl.Data;
					}
				}

				// The information flow is shown by its Name string, not as a reference.
				IAlfaControl ctrl = aView.FindControl("InformationFlow");
				if (ctrl != null)
				{
					AlfaReference ifRef = Cntx.GetRefValue(aView.BaseReference, "InformationFlow");

					string ifString = Cntx.GetStrValue(ifRef, "Name");
					ctrl.Data = ifString;
				}
			}
			catch (Exception anException)
			{
				aView.ErrorState.Set(anException, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetLocalComponents(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// Върну локалните компоненти на зависимата приложна система на интерфейса
				AlfaReference appSysRef = Cntx.GetRefValue(aView.BaseReference, "System");
				// The stored component is read here so it can be preselected in whichever list is
				// built below.
				AlfaReference localRef = Cntx.GetRefValue(aView.BaseReference, "LocalComponent");

				string iType = Cntx.GetStrValue(aView.BaseReference, "InterfaceType");
				if (iType == "")
				{
					if (!appSysRef.IsEmpty)
					{
						// Vръщаме само локалните компоненти
						AlfaSql sql = new AlfaSql(ArchitecturePlanManager.GetCorrectClassName(Cntx, appSysRef, "LocalComponent"), "Name,Version", "Name,Version");
						sql.Where = "Owner Contains '" + appSysRef + "'";

						AlfaDataSet ds_1 = Cntx.GetDataSet(sql);
						// An empty row is inserted ahead of the owned components before the stored
						// component is selected.
						ds_1.InsertRow(0);
						ds_1.Select(localRef, true);
						aCtrl.DataSet = ds_1;
					}
				}
				else if (iType == "Source" || iType == "Target")
				{
					// Source and Target interfaces cannot change their component. The control is
					// disabled and lists only the component already stored.
					aCtrl.Enabled = false;
					
					if (!localRef.IsEmpty)
					{
						AlfaDataSet ds_1 = Cntx.GetDataSet(localRef, "Name,Version", "");
						ds_1.Select(localRef, true);
						aCtrl.DataSet = ds_1;
					}
				}
			}
			catch (Exception anException)
			{
				aView.ErrorState.Set(anException, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetComponentServices(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaReference localRef = Cntx.GetRefValue(aView.BaseReference, "LocalComponent");
				AlfaRefArray tsRefArr = Cntx.GetRefArrayValue(aView.BaseReference, "TechnicalServices");

				// Ако не е избран компонент
				if (localRef.IsEmpty)
				{
					// Ще върнем сервизите на зависимата СС, само ако тя е компонент
					AlfaReference appSysRef = Cntx.GetRefValue(aView.BaseReference, "System");
					string appSysClass = Cntx.GetClassName(appSysRef);
					// Without a chosen component, the system itself serves as the component only
					// when its class is Component or SolutionComponent. Otherwise no service list
					// is given.
					if (appSysClass == "Component" || appSysClass == "SolutionComponent")
					{
						localRef = appSysRef;
					}
				}

				if (!localRef.IsEmpty)
				{
					ServiceManager srvMgr = new ServiceManager(Cntx);
					AlfaDataSet ds = srvMgr.GetComponentTechnicalServices(localRef);
					// Services already stored on the record are preselected in the list.
					ds.Select(tsRefArr, true);
					aCtrl.DataSet = ds;
				}
			}
			catch (Exception anException)
			{
				aView.ErrorState.Set(anException, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetServiceOperations(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaRefArray srvRefArr = Cntx.GetRefArrayValue(aView.BaseReference, "TechnicalServices");
				AlfaRefArray opRefArr = Cntx.GetRefArrayValue(aView.BaseReference, "TechnicalOperations");
				// Operations are offered only for the services already stored. With none stored,
				// the control gets no dataset.
				if (srvRefArr.Count > 0)
				{
					ServiceManager srvMgr = new ServiceManager(Cntx);
					AlfaDataSet opDs = srvMgr.GetTechnicalOperations(srvRefArr);
					opDs.Select(opRefArr, true);
					aCtrl.DataSet = opDs;
				}
			}
			catch (Exception anException)
			{
				aView.ErrorState.Set(anException, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnPutControlData")]
		public void OnChangeLocalComponent(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// When the control has no list, nothing is stored and the services and operations
				// stay as they are.
				if (AlfaDataSet.IsNullOrEmpty(aCtrl.DataSet))
				{
					return;
				}

				AlfaReference oldRef = Cntx.GetRefValue(aView.BaseReference, "LocalComponent");
				AlfaReference newRef = AlfaReference.Empty;
				// Only the first selected row counts. No selection clears LocalComponent.
				AlfaRefArray selRefs = aCtrl.DataSet.GetSelection();
				if (selRefs.Count > 0)
				{
					newRef = selRefs[0];
				}

				// Keeping the same component returns early, so the chosen services and operations
				// survive.
				if (newRef.Equals(oldRef))
				{
					return;
				}

				if (newRef.IsEmpty)
				{
					Cntx.ClearValue(aView.BaseReference, "LocalComponent");
				}
				else
				{
					Cntx.PutValue(aView.BaseReference, "LocalComponent", newRef);
				}

				// Services and operations are removed whenever the component changes, because they
				// were chosen from the previous component's lists.
				AlfaRefArray tsRefs = Cntx.GetRefArrayValue(aView.BaseReference, "TechnicalServices");
				foreach (AlfaReference tsRef in tsRefs)
				{
					Cntx.RemoveRelation(aView.BaseReference, "TechnicalServices", tsRef);
				}
				AlfaRefArray toRefs = Cntx.GetRefArrayValue(aView.BaseReference, "TechnicalOperations");
				foreach (AlfaReference toRef in toRefs)
				{
					Cntx.RemoveRelation(aView.BaseReference, "TechnicalOperations", toRef);
				}
			}
			catch (Exception anException)
			{
				aView.ErrorState.Set(anException, AppError.Error);
			}
		}
	}

	[AlfaClass("EditorHandler")]
	public class ISystem_Main_EditorHandler : ISystem_EditorHandler
	{
		/// <summary>
		/// The system found at entry. OnSubmitSystem compares the current value against it to
		/// detect a change.
		/// </summary>
		AlfaReference systemRef = AlfaReference.Empty;

		public ISystem_Main_EditorHandler()
			: base()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public override void OnEnterView(IAlfaView aView)
		{
			try
			{
				systemRef = Cntx.GetRefValue(aView.BaseReference, "System");

				IAlfaControl ctrl = aView.FindControl("InformationFlow");
				if (ctrl != null)
				{
					AlfaReference ifRef = Cntx.GetRefValue(aView.BaseReference, "InformationFlow");

					string ifString = Cntx.GetStrValue(ifRef, "Name");
					ctrl.Data = ifString;
				}
			}
			catch (Exception anException)
			{
				aView.ErrorState.Set(anException, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public void OnSubmitSystem(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaReference curSysRef = Cntx.GetRefValue(aView.BaseReference, "System");
				if (!curSysRef.Equals(systemRef))
				{
					// systemRef is updated before clearing, so a second click with no further
					// change removes nothing.
					systemRef = curSysRef;

					// Изтриваме старите връзки
					AlfaReference oldRef = Cntx.GetRefValue(aView.BaseReference, "LocalComponent");
					if (!oldRef.IsEmpty)
					{
						Cntx.RemoveRelation(aView.BaseReference, "LocalComponent", oldRef);
					}

					AlfaRefArray tsRefs = Cntx.GetRefArrayValue(aView.BaseReference, "TechnicalServices");
					foreach (AlfaReference tsRef in tsRefs)
					{
						Cntx.RemoveRelation(aView.BaseReference, "TechnicalServices", tsRef);
					}
					AlfaRefArray toRefs = Cntx.GetRefArrayValue(aView.BaseReference, "TechnicalOperations");
					foreach (AlfaReference toRef in toRefs)
					{
						Cntx.RemoveRelation(aView.BaseReference, "TechnicalOperations", toRef);
					}
				}
			}
			catch (Exception anException)
			{
				aView.ErrorState.Set(anException, AppError.Error);
			}
		}
	}

	[AlfaClass("EditorHandler")]
	public class ISystem_Seq_EditorHandler : AlfaExecutable
	{
		/// <summary>
		/// Filled on entry. ifObject supplies the flow's From and To for relinking on exit. dsOrg
		/// is the sequence that OnGetPresentationData copies and OnButtonClick reorders.
		/// </summary>
		InformationFlowObject ifObject;
		AlfaDataSet dsOrg;

		public ISystem_Seq_EditorHandler()
			: base()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				AlfaReference iSysRef = aView.BaseReference;
				ifObject = InformationFlowManager.GetIFObject(Cntx, iSysRef);
				AlfaDataSet dsSortedIS = InformationFlowManager.GetSortedInterfaceSystems(Cntx, ifObject);
				ifObject.Systems = dsSortedIS;

				// Ще заредим ID-то и имената на системите
				AlfaRefArray sysReferenceArr = dsSortedIS.GetColumnRefArray("System");
				sysReferenceArr.Adjoin(dsSortedIS.GetColumnRefArray("LocalComponent"));
				RefHashArray objReferenceArr = new RefHashArray(sysReferenceArr);
				objReferenceArr.Adjoin(ifObject.FromOwner);
				objReferenceArr.Adjoin(ifObject.ToOwner);
				objReferenceArr.Adjoin(ifObject.Source.Component);
				objReferenceArr.Adjoin(ifObject.Target.Component);
				AlfaDataSet dsObjs = Cntx.GetDataSet(objReferenceArr.RefArray, "ID,Name,Version", "Name,Version");

				AlfaDataSet dsSeq = Cntx.CreateDataSet();
				dsSeq.AddColumn("Type", AlfaValueType.String, false);
				dsSeq.AddColumn("ID", AlfaValueType.String, false);
				dsSeq.AddColumn("Object", AlfaValueType.String, false);
				dsSeq.Info = new AlfaDataSetInfo();
				// Display widths for the Type, ID and Object columns are 30, 10 and 60.
				dsSeq.Info.CreateColInfo("", dsSeq.GetColIndex("Type"), 30);
				dsSeq.Info.CreateColInfo("", dsSeq.GetColIndex("ID"), 10);
				dsSeq.Info.CreateColInfo("", dsSeq.GetColIndex("Object"), 60);

				AlfaReference tmpRef = null;
				AlfaReference curFrom = AlfaReference.Empty;
				AlfaReference curFromComp = AlfaReference.Empty;
				string fromTypeValue = "";

				tmpRef = ifObject.From;
				curFrom = ifObject.FromOwner;
				// When From differs from its owner, From is shown as the component under that
				// owner. A source interface component, if present, replaces both the component and
				// the row reference.
				curFromComp = curFrom.Equals(ifObject.From) ? AlfaReference.Empty : ifObject.From;
				fromTypeValue = SolTr.Translate("Source");

				if (!ifObject.Source.Component.IsEmpty)
				{
					curFromComp = ifObject.Source.Component;
					fromTypeValue = SolTr.Translate("Source Interface");
					tmpRef = ifObject.Source.Component;
				}
				AlfaDataSetRow fromRow = AddRow(dsSeq, tmpRef, curFrom, curFromComp, fromTypeValue, dsObjs);
				// The first and last rows are the flow's fixed endpoints. They cannot be selected
				// or enabled, so they cannot be moved.
				fromRow.IsSelectable = false;
				fromRow.IsEnabled = false;

				for (int i = 0; i < dsSortedIS.Count; i++)
				{
					fromTypeValue = "";
					tmpRef = dsSortedIS[i].Reference;
					curFrom = dsSortedIS.GetReference(i, "System");
					curFromComp = dsSortedIS.GetReference(i, "LocalComponent");
					AddRow(dsSeq, tmpRef, curFrom, curFromComp, fromTypeValue, dsObjs);
				}
				tmpRef = ifObject.To;
				curFrom = ifObject.ToOwner;
				curFromComp = curFrom.Equals(ifObject.To) ? AlfaReference.Empty : ifObject.To;
				fromTypeValue = SolTr.Translate("Target");

				if (!ifObject.Target.Component.IsEmpty)
				{
					curFromComp = ifObject.Target.Component;
					fromTypeValue = SolTr.Translate("Target Interface");
					tmpRef = ifObject.Target.Component;
				}

				AlfaDataSetRow toRow = AddRow(dsSeq, tmpRef, curFrom, curFromComp, fromTypeValue, dsObjs);
				toRow.IsSelectable = false;
				toRow.IsEnabled = false;
				dsOrg = dsSeq;
			}
			catch (Exception anException)
			{
				aView.ErrorState.Set(anException, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public void OnGetPresentationData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// A fresh dataset is always assigned. It stays empty if entry failed and dsOrg is
				// null.
				anObject.DataSet = Cntx.CreateDataSet();
				if (dsOrg != null)
				{
					anObject.DataSet.CopyFrom(dsOrg);
				}
			}
			catch (Exception anException)
			{
				anObject.ErrorState.Set(anException, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public void OnButtonClick(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaDataSet dsSeqCt = null;
				AlfaDataSet dsSeq = null;
				dsSeqCt = aView.GetControlDataSet("dsSeq");  //control
				
				dsSeq = dsOrg;
				if (AlfaDataSet.IsNullOrEmpty(dsSeq))
				{
					return;
				}

				// The selection is read from the control's dataset, but rows are moved inside
				// dsOrg, matched by reference.
				AlfaIntArray selIdxs = dsSeqCt.SelectedIndexes;
				if (selIdxs.Count == 0)
				{
					return;
				}

				dsSeq.ClearSelect();
				dsSeqCt.ClearSelect();
				// Index 0 and the last index hold the endpoints, so moves stay between firstIdx
				// and lastIdx.
				int firstIdx = 1;
				int lastIdx = dsSeq.Count - 1;

				AlfaRefArray movingRefArr = new AlfaRefArray();
				for (int i = 0; i < selIdxs.Count; i++)
				{
					movingRefArr.Add(dsSeq[selIdxs[i]].Reference);
				}

				if (aCtrl.Name == "btnUp")
				{
					for (int i = 0; i < movingRefArr.Count; i++)
					{
						int idx = dsSeq.Rows.IndexOf(movingRefArr[i]);
						AlfaDataSetRow row = dsSeq[idx];

						dsSeq.Rows.RemoveAt(idx);

						int newIdx = idx - 1;
						// Moving up past the top wraps to the end. Example: in [S,a,b,c,T], moving
						// a up removes it, leaving [S,b,c,T], then inserts it at lastIdx-1 = 3,
						// giving [S,b,c,a,T].
						if (newIdx >= firstIdx)
						{
							dsSeq.Rows.Insert(newIdx, row);
						}
						else
						{
							dsSeq.Rows.Insert(lastIdx - 1, row);
						}
					}
				}
				else  //down
				{
					for (int i = movingRefArr.Count - 1; i >= 0; i--)
					{
						int idx = dsSeq.Rows.IndexOf(movingRefArr[i]);
						AlfaDataSetRow row = dsSeq[idx];
						dsSeq.Rows.RemoveAt(idx);

						int newIdx = idx + 1;

						// Moving down past the bottom wraps to the top. Example: in [S,a,b,c,T],
						// moving c down removes it and reinserts it at index 1, giving
						// [S,c,a,b,T].
						if (newIdx < lastIdx)
						{
							dsSeq.Rows.Insert(newIdx, row);
						}
						else
						{
							dsSeq.Rows.Insert(firstIdx, row);
						}
					}
				}

				// The moved rows are selected again by reference, so repeated clicks keep moving
				// the same rows.
				dsSeq.Select(movingRefArr, true);
			}
			catch (Exception anException)
			{
				aView.ErrorState.Set(anException, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			if (!bRes) // reject
			{
				return;
			}

			try
			{
				AlfaDataSet dsSeq = aView.GetControlDataSet("dsSeq");
				if (AlfaDataSet.IsNullOrEmpty(dsSeq))
				{
					return;
				}

				int isClassId = Cntx.GetClassId("InterfaceSystem");

				// Do not pick up the "fake" service-type interface systems because of the 'InterfaceType IS NULL' WHERE clause
				AlfaSql sql = new AlfaSql("InterfaceSystem", "Predecessor,Successor", "");
				sql.Where = "(AND InformationFlow Contains " + aView.BaseReference.ToSqlString() + " InterfaceType IS NULL )";
				AlfaDataSet ds = Cntx.GetDataSet(sql);
				// Maps each real interface system in this flow to its stored Predecessor and
				// Successor. These are compared with the new neighbours to skip unchanged rows.
				Dictionary<AlfaReference, Tuple<AlfaReference, AlfaReference>> refDict = new Dictionary<AlfaReference, Tuple<AlfaReference, AlfaReference>>();
				for (int i = 0; i < ds.Count; i++)
				{
					AlfaReference isRef = ds[i].Reference;
					AlfaReference isPread = ds.GetReference(i, "Predecessor");
					AlfaReference isSucc = ds.GetReference(i, "Successor");
					refDict.Add(isRef, new Tuple<AlfaReference, AlfaReference>(isPread, isSucc));
				}

				// Endpoints and rows outside the query are removed, so neighbours are worked out
				// among real interface systems only.
				for (int i = dsSeq.Count - 1; i >= 0; i--)
				{
					AlfaReference tmpRef = dsSeq[i].Reference;

					if (!refDict.ContainsKey(tmpRef))
					{
						dsSeq.Rows.RemoveAt(i);
					}
				}

				for (int i = 0; i < dsSeq.Count; i++)
				{
					AlfaReference isRef = dsSeq[i].Reference;
					if (isRef.ClassId != isClassId)
					{
						continue;
					}

					// Ако е някакъв друг обект в последователността, го пропускаме
					if (!refDict.TryGetValue(isRef, out var predSucc))
					{
						continue;
					}

					AlfaReference oldPred = predSucc.Item1;
					AlfaReference oldSucc = predSucc.Item2;

					AlfaReference newPred = AlfaReference.Empty;
					AlfaReference newSucc = AlfaReference.Empty;
					// The first remaining row links back to the flow's From, and the last links
					// forward to its To. Example: for [a,b], a gets From and b, and b gets a and
					// To.
					if (i == 0) //first
					{
						newPred = ifObject.From;
					}
					else
					{
						newPred = dsSeq[i - 1].Reference;
					}

					if (i == dsSeq.Count - 1) //last
					{
						newSucc = ifObject.To;
					}
					else
					{
						newSucc = dsSeq[i + 1].Reference;
					}

					// An UPDATE is issued only when the predecessor or successor actually changes.
					// It goes straight to the model source, matched by REFSTR.
					if (!newPred.Equals(oldPred) || !newSucc.Equals(oldSucc))
					{
						AlfaUpdateSql sqlUpd = new AlfaUpdateSql("InterfaceSystem");
						sqlUpd.Where = "REFSTR = " + isRef.ToSqlString();
						sqlUpd.Update = "Predecessor = " + newPred.ToSqlString() + ", Successor = " + newSucc.ToSqlString();
						Cntx.ModelSource.ExecuteCommandSql(sqlUpd);
					}
				}
			}
			catch (Exception anException)
			{
				aView.ErrorState.Set(anException, AppError.Error);
			}
		}

		/// <summary>
		/// Builds one sequence row. ID and name come from the system. If a component is found among
		/// the loaded objects, the component's ID is used and the name becomes "System
		/// (Component)", or just the component's name when the system has none. Objects not found
		/// leave empty strings.
		/// </summary>
		AlfaDataSetRow AddRow(AlfaDataSet ds, AlfaReference anISRef, AlfaReference aSysRef, AlfaReference aCompRef, string aTypeValue, AlfaDataSet dsObjs)
		{
			int objIdx = dsObjs.Rows.IndexOf(aSysRef);
			string idString = "";
			string name = "";
			if (objIdx != -1)
			{
				idString = dsObjs.GetCombinedString(objIdx, "ID", " ", true);
				name = dsObjs.GetCombinedString(objIdx, "Name,Version", " ", true);
			}

			string newIdString = idString;
			string newName = name;

			// 29.01.2024 - Ако има избран компонент клиент или сървър, то използваме неговите данни!
			if (!aCompRef.IsEmpty)
			{
				objIdx = dsObjs.Rows.IndexOf(aCompRef);

				if (objIdx != -1)
				{
					string idCompString = dsObjs.GetCombinedString(objIdx, "ID", " ", true);
					string nameComp = dsObjs.GetCombinedString(objIdx, "Name,Version", " ", true);
					newIdString = idCompString;
					if (name != "")
					{
						newName = name + " (" + nameComp + ")";
					}
					else
					{
						newName = nameComp;
					}
				}
			}

			AlfaDataSetRow row = ds.AddEmptyRow(anISRef);
			ds.SetValue(row, "Type", aTypeValue);
			ds.SetValue(row, "ID", newIdString);
			ds.SetValue(row, "Object", newName);
			row.Category = "ISystem";

			return row;
		}
	}
}
