/*
 * Lets the user edit the object state of an application's connections and bring them into line
 * with the application's own state. OnEnterView must run first, because it loads the application
 * instance and a two-column grid of its connections that every other method uses. Rows whose state
 * changes are marked Changed, and on a confirmed exit only those rows are written back to their
 * connection instances.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class PRF_StateEditorHandler : ArtifactEditorHandler
	{
		/// <summary>
		/// Both fields are null until OnEnterView succeeds, and every other handler method relies
		/// on them.
		/// </summary>
		AlfaInstance appInst = null;
		AlfaDataSet dsIF = null;
		public PRF_StateEditorHandler()
		{
		}

		/// <summary>
		/// Copies the application's current state, with its translated caption, into every
		/// connection row whose state differs, and marks those rows Changed so OnExitView will save
		/// them.
		/// </summary>
		[AlfaMethodAttribute("EditorHandler", "OnButtonClick")]
		public void OnPropagateState(IAlfaView aView, IAlfaControl aBtn)
		{
			try
			{
				string curState = Cntx.GetStrValue(appInst, "ObjectState", false);
				AlfaStrValue strVal = new AlfaStrValue(curState, Tr.TranslateMM(curState));
				for (int i = 0; i < dsIF.Count; i++)
				{
					if (dsIF.GetString(i, "ObjectState", false) == curState)
						continue;
					dsIF.SetValue(i, "ObjectState", strVal);
					dsIF[i].Changed = true;
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex);
			}
		}
		[AlfaMethodAttribute("EditorHandler", "OnEnterView")]
		public override void OnEnterView(IAlfaView aView)
		{
			try
			{
				appInst = Cntx.GetInstance(aView.BaseReference);
				AlfaRefArray appColl = new AlfaRefArray(appInst.Reference);
				dsIF = ApplicationManager.GetConnectionsDataSet(Cntx, appColl);
				// Remove unnecessary columns from the DataSet obtained by ApplicationManager.GetConnectionsDataSet method.
				for (int i = dsIF.Columns.Count - 1; i >= 0; i--)
				{
					if (dsIF.Columns[i] == "Name" || dsIF.Columns[i] == "ObjectState")
					{
						continue;
					}
					dsIF.RemoveColumn(i);
				}
				// Configure columns.
				dsIF.Info = new AlfaDataSetInfo();
				dsIF.Info.CreateColInfo(SolTr.Translate("Name"), dsIF.Columns.IndexOf("Name"), 70);
				dsIF.Info.CreateColInfo(SolTr.Translate("Object State"), dsIF.Columns.IndexOf("ObjectState"), 30);
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex);
			}
		}

		/// <summary>
		/// The choices in the state column depend on the application's state. For a retired
		/// application, the column becomes read-only with no choices and every row is forced to
		/// retired. For a planned application, the active state is removed from the choices and
		/// rows in the active state become planned. In any other state, every state name is
		/// offered.
		/// </summary>
		[AlfaMethodAttribute("EditorHandler", "OnGetPresentationData")]
		public void OnGetInformationFlows(AlfaPresentationDataSet anObject)
		{
			try
			{
				int stateCol = dsIF.Columns.IndexOf("ObjectState");
				AlfaDataSetColInfo colInfo = dsIF.Info.GetColInfo(stateCol);
				if (colInfo == null)
				{
					return;
				}
				AlfaStrArray stateNames = ObjectStateManager.GetStateNames(Cntx);
				string type = Cntx.GetStrValue(appInst, "ObjectState", false);
				string activeStateName = ObjectStateManager.GetActiveStateName(Cntx);
				string retiredStateName = ObjectStateManager.GetRetiredStateName(Cntx);
				string planStateName = ObjectStateManager.GetPlanStateName(Cntx);

				// Forced rows are marked Changed, so the new states are saved on exit even though
				// the user never edited them.
				if (type == retiredStateName)
				{
					colInfo.ReadOnly = true;
					colInfo.Range = null;
					for (int i = 0; i < dsIF.Count; i++)
					{
						if (dsIF.GetString(i, "ObjectState", false) == retiredStateName)
							continue;
						AlfaStrValue strVal = new AlfaStrValue(retiredStateName, Tr.TranslateMM(retiredStateName));
						dsIF.SetValue(i, "ObjectState", strVal);
						dsIF[i].Changed = true;
					}
					anObject.DataSet = dsIF;
					return;
				}
				else if (type == planStateName)
				{
					colInfo.ReadOnly = false;
					stateNames.Remove(activeStateName);
					colInfo.Range = Cntx.CreateStringDataSet(stateNames, false, false);
					CommonUtil.TranslateMMDataSet(colInfo.Range);
					for (int i = 0; i < dsIF.Count; i++)
					{
						if (dsIF.GetString(i, "ObjectState", false) != activeStateName)
							continue;
						AlfaStrValue strVal = new AlfaStrValue(planStateName, Tr.TranslateMM(planStateName));
						dsIF.SetValue(i, "ObjectState", strVal);
						dsIF[i].Changed = true;
					}
					anObject.DataSet = dsIF;
					return;
				}
				colInfo.ReadOnly = false;
				colInfo.Range = Cntx.CreateStringDataSet(stateNames, false, false);
				CommonUtil.TranslateMMDataSet(colInfo.Range);
				anObject.DataSet = dsIF;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
				anObject.CaptionBarString = ex.Message;
			}
		}

		[AlfaMethodAttribute("EditorHandler", "OnExitView")]
		public override void OnExitView(IAlfaView aView, bool bRes)
		{
			// Rows not marked Changed are skipped. A row whose connection instance cannot be
			// opened for update is also skipped.
			if (!bRes) return;
			try
			{
				for (int i = 0; i < dsIF.Count; i++)
				{
					if (dsIF[i].Changed)
					{
						AlfaInstance connection = Cntx.GetInstanceForUpdate(dsIF[i].Reference);
						if (connection != null)
						{
							Cntx.PutValue(connection, "ObjectState", dsIF.GetString(i, "ObjectState", false));
						}
					}
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex);
			}
		}
	}
}
