/*
 * Lists compliance control set instances for the control set, domain, status and date chosen in
 * the context object. It colours each row by release status and stores in the row's Category the
 * actions that row allows. OnGetData fills the controlSetRef and domainRef fields and the cached
 * compliance manager, which duplication and the action handlers reuse. Actions on instances
 * flagged Dirty are refused, except closing one that has an activation error, and every handler
 * puts exceptions into ErrorState.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class CMPL_InstancesDataSet : ArtifactDataSet
	{
		private ComplianceManager cmplMan = null;

		private AlfaInstance tmpInst = null;

		/// <summary>
		/// Set by OnGetData and OnCreateInstance from the context object; OnDuplicateInstance
		/// reuses whatever was stored last.
		/// </summary>
		private AlfaReference controlSetRef = AlfaReference.Empty;
		private AlfaReference domainRef = AlfaReference.Empty;

		public CMPL_InstancesDataSet() : base()
		{
		}

		[ AlfaMethod("PresentationObjectHandler", "OnGetData") ]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// These three status strings drive both the legend and the row colouring below:
				// default is white, approved is green and retired is yellow.
				string actStat = Cntx.ReleaseStatusManager.GetDefaultStatus("ComplianceControlSetInstance");
				string apprStat = Cntx.ReleaseStatusManager.GetApprovedStatus("ComplianceControlSetInstance");
				string retStatSet = Cntx.ReleaseStatusManager.GetRetiredStatusSet("ComplianceControlSetInstance");

				AlfaPOLegend leg = anObject.CreateLegend();
				string classCaption = CommonUtil.GetClassTrCaption(Cntx, "ComplianceControlSetInstance");
				AlfaPOLegendGroup grp = leg.CreateGroup(classCaption + " " + SolTr.Translate("Status"));

				string legStr = string.Format(SolTr.Translate("Policies of {0} may be adjusted."), classCaption);
				grp.CreateRectangle(Tr.TranslateMM(actStat) + ": " + legStr, System.Drawing.Color.White).DrawBorder = true;
				legStr = SolTr.Translate("Compliance project controls can be evaluated during the corresponding period.");
				grp.CreateRectangle(Tr.TranslateMM(apprStat) + ": " + legStr, ComplianceManager.Green).DrawBorder = true;
				legStr = SolTr.Translate("The control evaluation is completed.");
				grp.CreateRectangle(Tr.TranslateMM(retStatSet) + ": " + legStr, ComplianceManager.Yellow).DrawBorder = true;

				AlfaButton btn = anObject.FindButtonByName("RollbackActivation");
				// Without an expand manager, the RollbackActivation button is hidden.
				if (Cntx.ModelSource.ExpandManager == null)
				{
					if (btn != null)
						btn.Visible = false;
				}

				if (statDef == null)
					statDef = Cntx.ReleaseStatusManager.GetReleaseStatusDef("ComplianceControlSetInstance");

				if (cmplMan == null)
					cmplMan = SolutionFactory.CreateComplianceManager(Cntx);

				// With no control set in the context, it returns before querying and leaves
				// anObject.DataSet as it was.
				controlSetRef = Cntx.GetRefValue(anObject.ContextReference, "ControlSet");
				if (controlSetRef.IsEmpty)
					return;

				domainRef = Cntx.GetRefValue(anObject.ContextReference, "Domain");
				string status = Cntx.GetStrValue(anObject.ContextReference, "Status");
				DateTime dt = Cntx.GetDateTimeValue(anObject.ContextReference, "Date");

				// Published so other handlers can read the selected control set through
				// ComplianceManager.GetGlobalVar.
				ComplianceManager.AddGlobalVar(Cntx, "ControlSet", controlSetRef);

				ReadDefinition(anObject);

				if (vx == null)
					return;

				string showProps = vx.GetClassShowProps("ComplianceControlSetInstance");
				string sortProps = vx.GetClassSortProps("ComplianceControlSetInstance");

				// Status and ActivationError are added to the selected columns because the row
				// loop reads both.
				AlfaStrArray props = new AlfaStrArray(showProps, ',');
				props.Adjoin("Status");
				props.Adjoin("ActivationError");
				showProps = props.ToCommaString();

				AlfaSql sql = new AlfaSql("ComplianceControlSetInstance", showProps, sortProps);
				// The filter is built in prefix form. For example, control set X, no domain and
				// status Active give (AND ControlSet CONTAINS X Domain IS NULL Status = 'Active'),
				// with any single quotes in the status doubled.
				sql.Where = "(AND ControlSet CONTAINS " + controlSetRef.ToSqlString();
				if (! domainRef.IsEmpty)
					sql.Where += " Domain CONTAINS " + domainRef.ToSqlString();
				else
					sql.Where += " Domain IS NULL";
				if (status != "")
					sql.Where += " Status = '" + status.Replace("'", "''") + "'";
				// A date condition on StartDate and EndDate is added only when the context's Date
				// is set.
				if (dt != DateTime.MinValue)
					sql.Where += " " + DateTimeUtil.GetIntervalSql(Cntx, "StartDate", "EndDate", dt);
				sql.Where += ")";

				AlfaDataSet ds = Cntx.GetDataSet(sql);
				ds.Info = new AlfaDataSetInfo();
				ds.Info.FixedColCount = vx.NumberOfFixedColumns;
				for (int i = 0; i < props.Count; i++)
				{
					// Each column is captioned with its alias and bound to the property's position
					// among the returned columns.
					string colName = (string)vx.GetClassPropertyAlias("ComplianceControlSetInstance", props[i]);
					ds.Info.CreateColInfo(colName, ds.Columns.IndexOf(props[i]));
				}

				for (int i = 0; i < ds.Count; i++)
				{
					AlfaStrArray acts = new AlfaStrArray();
					string instStat = ds.GetString(i, "Status", false);

					System.Drawing.Color bgCol = System.Drawing.Color.White;
					// The default status gives white with Activate. The approved status gives
					// green with five lifecycle actions. Any other status gives yellow with no
					// actions.
					if (instStat == actStat)
						acts.Add("Activate");
					else if (instStat == apprStat)
					{
						bgCol = ComplianceManager.Green;
						acts.Add("Amend");
						acts.Add("Notify");
						acts.Add("Close");
						acts.Add("ChangeEnd");
						acts.Add("Withdraw");
					}
					else
						bgCol = ComplianceManager.Yellow;

					// An activation error overrides the status colour with red but keeps the
					// actions; for example, an approved row with an error is red and still offers
					// Amend.
					if (ds.GetString(i, "ActivationError") != "")
						bgCol = ComplianceManager.Red;

					// A dirty instance is shown gray and loses all actions, except Close when it
					// also has an activation error, which matches the CloseInstance check.
					if (Cntx.GetBoolValue(ds[i].Reference, "Dirty"))
					{
						bgCol = System.Drawing.Color.Gainsboro;
						acts.Clear();
						if (ds.GetString(i, "ActivationError") != "")
							acts.Add("Close");
					}

					if (ds[i].RowInfo == null)
						ds[i].RowInfo = new AlfaDataSetRowInfo();

					ds[i].RowInfo.BgColor = bgCol;
					ds[i].RowInfo.FgColor = System.Drawing.Color.Black;
					// Category carries the allowed actions as a comma-separated list, for example
					// "Activate" for a default-status row.
					ds[i].Category = acts.ToCommaString();
				}

				anObject.DataSet = ds;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		[ AlfaMethod("PresentationObjectHandler", "OnCreateInstance") ]
		public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Creation reads the control set and domain from the context again. It fails with
				// a translated message if no control set is chosen.
				controlSetRef = Cntx.GetRefValue(anObject.ContextReference, "ControlSet");
				if (controlSetRef.IsEmpty)
					throw new AlfaSolutionException(Tr.Translate("You must first select the compliance control set."));

				domainRef = Cntx.GetRefValue(anObject.ContextReference, "Domain");

				ComplianceControlSet csSpec = new ComplianceControlSet(controlSetRef);
				csSpec.Read(Cntx);

				cmplMan.CreateCSInstance(csSpec, domainRef, anInfo.Reference, AlfaReference.Empty);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		[ AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance") ]
		public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				// Only a real object duplication is handled; other operations routed here do
				// nothing. The control set and domain come from the fields stored by the last data
				// load or creation.
				if (anInfo.Operation == ButtonOperation.ObjectDuplicate)
				{
					ComplianceControlSet csSpec = new ComplianceControlSet(controlSetRef);
					csSpec.Read(Cntx);

					cmplMan.CreateCSInstance(csSpec, domainRef, anInfo.Reference, aSrcRef);
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		[ AlfaMethod("PresentationObjectHandler", "OnAfterEdit") ]
		public void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
		{
			// Nothing happens when the edit did not succeed.
			if (! bRes)
				return;

			try
			{
				bool isAmend = Cntx.GetBoolValue(anInfo.Reference, "AmendInstance");
				AlfaReference baseRef = Cntx.GetRefValue(anInfo.Reference, "BASE");
				// When the edited object has AmendInstance set, the follow-up is an edit of the
				// object held in its BASE property, under the action name AmendInstance.
				if (isAmend)
				{
					anInfo.Reference = baseRef;
					anInfo.NextOperation = ButtonOperation.Edit;
					anInfo.Name = "AmendInstance";
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Dirty is read once and checked per action; RollbackActivation skips the check.
				bool isDirty = Cntx.GetBoolValue(anInfo.Reference, "Dirty");
				switch (anInfo.Name)
				{
				case "ActivateInstance":
					if (isDirty)
						throw new AlfaSolutionException(string.Format(SolTr.Translate("Cannot access object of type {0}."), CommonUtil.GetClassTrCaption(Cntx, "ComplianceControlSetInstance")));
					// Activation runs synchronously only under a developer expand manager and
					// asynchronously otherwise; the message and refresh are the same either way.
					if ((Cntx.ModelSource.ExpandManager != null) && Cntx.ModelSource.ExpandManager.IsDeveloper)
					{
						cmplMan.ActivateCSInstance(anInfo.Reference);
					}
					else
					{
						cmplMan.ActivateCSInstanceAsynch(anInfo.Reference);
					}
					anInfo.Message = SolTr.Translate("Your compliance project has been submitted for activation.\r\nDuring the time that the activation is in progress, the compliance project will be highlighted gray.\r\nClick the Update button to confirm completion of the activation process.");
					anInfo.NextOperation = ButtonOperation.Refresh;
					break;

				case "CloseInstance":
					string errMsg = Cntx.GetStrValue(anInfo.Reference, "ActivationError");
					// A dirty instance may still be closed when it has an activation error,
					// matching the Close action offered on such rows.
					if (isDirty && errMsg == "")
						throw new AlfaSolutionException(string.Format(SolTr.Translate("Cannot access object of type {0}."), CommonUtil.GetClassTrCaption(Cntx, "ComplianceControlSetInstance")));

					cmplMan.CloseActiveCSInstance(anInfo.Reference);
					anInfo.Message = string.Format(SolTr.Translate("The {0} has been set to a retired status."), CommonUtil.GetClassTrCaption(Cntx, "ComplianceControlSetInstance"));
					anInfo.NextOperation = ButtonOperation.Refresh;
					break;

				case "NotifyPersons":
					if (isDirty)
						throw new AlfaSolutionException(string.Format(SolTr.Translate("Cannot access object of type {0}."), CommonUtil.GetClassTrCaption(Cntx, "ComplianceControlSetInstance")));

					ComplianceCSInstance csInst2 = cmplMan.ReadCSInstance(anInfo.Reference);
					cmplMan.NotifyPersons(csInst2, AlfaReference.Empty);
					break;

				case "RollbackActivation":
					cmplMan.RollbackActivation(anInfo.Reference);
					break;

				case "AmendInstance":
					if (isDirty)
						throw new AlfaSolutionException(string.Format(SolTr.Translate("Cannot access object of type {0}."), CommonUtil.GetClassTrCaption(Cntx, "ComplianceControlSetInstance")));
					cmplMan.AmendCSInstanceAsynch(anInfo.Reference);
					anInfo.Message = SolTr.Translate("Your compliance project has been submitted for amendment.\r\nDuring the time that the amendment is in progress, the compliance project will be colored gray.\r\nClick the Update button to confirm completion of the amendment process.");
					anInfo.NextOperation = ButtonOperation.Refresh;
					break;

				case "ChangeEndDate":
					// A temporary context instance that holds the project reference in BASE is
					// opened for editing in place of the project itself.
					tmpInst = Cntx.CreateTmpInstance("CntxCMPLI_ChangeEndDate");
					Cntx.PutValue(tmpInst, "BASE", anInfo.Reference);
					anInfo.Reference = tmpInst.Reference;
					anInfo.NextOperation = ButtonOperation.Edit;
					break;

				default:
					// Any other action name falls through to the base class.
					base.OnExecuteAction(anObject, anInfo);
					break;
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
		public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				base.OnDeleteInstance(anObject, anInfo);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
	}
}
