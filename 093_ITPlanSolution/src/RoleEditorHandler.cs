/*
 * Manages the editor for a role's role type, responsible and proposed responsible. On entry it
 * captures the original values and loads the object's role types, keeping only those available for
 * the responsible's class (Person or OrgaUnit). The control-data handlers fill the responsible
 * text and the role-type list. They also compare current values with the captured ones to set
 * three change flags and may build an HTML link to a running transition workflow. On exit those
 * flags and the role type's plurality and duplicate settings decide whether saving is rejected;
 * otherwise running transition workflows may be cancelled and the proposed responsible cleared.
 * dsTypes is only assigned in EnterView, so the other handlers depend on it having run first.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// RoleView 에 대한 Handler 클래스
	/// </summary>
	[AlfaClass("EditorHandler")]
	public class RoleEditorHandler : AlfaExecutable
	{
		/// <summary>
		/// Role types of the object, keyed by role type reference and looked up with Rows.IndexOf,
		/// after EnterView has removed the rows not available for the responsible's class.
		/// </summary>
		AlfaDataSet dsTypes;
		/// <summary>
		/// Change flags recomputed by RefreshRoleTransitioning and read by ExitView, so ExitView
		/// sees the state of the last refresh.
		/// </summary>
		bool bPropRespChanged;
		bool bRoleChanged;
		bool bRespChanged;

		/// <summary>
		/// The object the edited role belongs to, used as a filter in the ExitView duplicate
		/// queries.
		/// </summary>
		AlfaReference objRef = AlfaReference.Empty;
		string respClassName = "";
		/// <summary>
		/// Column names in dsTypes chosen per responsible class in EnterView; a class other than
		/// Person or OrgaUnit keeps whatever values these already hold.
		/// </summary>
		string colAvailable = "PersonAvailable";
		string colPlurality = "PersonPlurality";
		/// <summary>
		/// Role type as first shown after entry, captured once by OnGetRoleTypes while
		/// bRoleTypeLoaded is false; it is the baseline for change detection and workflow lookup.
		/// </summary>
		AlfaReference oldRoleType = AlfaReference.Empty;
		bool bRoleTypeLoaded = false;
		/// <summary>
		/// Baselines read in EnterView and compared by string form against current values to detect
		/// changes.
		/// </summary>
		AlfaReference oldResponsible = AlfaReference.Empty;
		AlfaReference oldProposedResponsible = AlfaReference.Empty;
		/// <summary>
		/// ManageTransitions value of the original role type, set to "No" when that type is not in
		/// dsTypes; the code compares it with "No", "Optional" and "Mandatory".
		/// </summary>
		string roleTypeManageTrans = "";
		/// <summary>
		/// Filled by RefreshRoleTransitioning when a running transition workflow is found, cleared
		/// at the start of each such refresh, and rendered by RefreshHtmlMessage.
		/// </summary>
		string htmlMessage = "";

		/// <summary>
		/// constructor
		/// </summary>
		public RoleEditorHandler()
		{
		}

		/// <summary>
		/// Captures the entry state and adapts the controls to the responsible's class; any failure
		/// goes to the view's error state instead of propagating.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void EnterView(IAlfaView aView)
		{
			try
			{
				// Reset so that the next OnGetRoleTypes call records this view's role type as the
				// new baseline.
				bRoleTypeLoaded = false;
				objRef = Cntx.GetRefValue(aView.BaseReference, "Object");
				dsTypes = RoleManager.GetRoleTypesInfo(Cntx, objRef);
				AlfaReference respRef = Cntx.GetRefValue(aView.BaseReference, "Responsible");
				oldResponsible = respRef;
				oldProposedResponsible = Cntx.GetRefValue(aView.BaseReference, "ProposedResponsible");
				respClassName = Cntx.GetClassName(respRef);
				switch (respClassName)
				{
					case "Person":
						colAvailable = "PersonAvailable";
						colPlurality = "PersonPlurality";

						// Person responsibles hide the org unit search and proposed organization
						// controls, and show the stored proposed responsible's name when there is
						// one.
						IAlfaControl ctrlPrsn = aView.FindControl("srchOrgaUnit");
						if (ctrlPrsn != null)
							ctrlPrsn.Visible = false;
						ctrlPrsn = aView.FindControl("ProposedOrganization");
						if (ctrlPrsn != null)
							ctrlPrsn.Visible = false;
						IAlfaControl ctrlProposedPrsn = aView.FindControl("ProposedPerson");
						if (!AlfaReference.IsNullOrEmpty(oldProposedResponsible) && ctrlProposedPrsn != null)
						{
							ctrlProposedPrsn.Data = Cntx.GetStrValue(oldProposedResponsible, "Name");
						}
						break;
					case "OrgaUnit":
						colAvailable = "OrgaUnitAvailable";
						colPlurality = "OrgaUnitPlurality";

						// The org unit search is moved to the person search's Top position so it
						// takes the hidden control's place.
						IAlfaControl ctrlOrgUnit = aView.FindControl("srchPerson");
						if (ctrlOrgUnit != null)
						{
							ctrlOrgUnit.Visible = false;
							IAlfaControl ctrlSrchOrgaUnit = aView.FindControl("srchOrgaUnit");
							if (ctrlSrchOrgaUnit != null)
							{
								((AlfaControl)ctrlSrchOrgaUnit).Top = ((AlfaControl)ctrlOrgUnit).Top;
							}
						}
						ctrlOrgUnit = aView.FindControl("ProposedPerson");
						if (ctrlOrgUnit != null)
							ctrlOrgUnit.Visible = false;
						IAlfaControl ctrlProposedPrsn2 = aView.FindControl("ProposedPerson");
						if (ctrlProposedPrsn2 != null)
							ctrlProposedPrsn2.Data = Cntx.GetStrValue(oldProposedResponsible, "Name");
						// The proposed organization is shown as name plus short name, for example
						// "Finance (FIN)", or just "Finance" when the short name is empty.
						IAlfaControl ctrlProposedOrgUnit = aView.FindControl("ProposedOrganization");
						if (!AlfaReference.IsNullOrEmpty(oldProposedResponsible) && ctrlProposedOrgUnit != null)
						{
							AlfaDataSet dsOrgUnit = Cntx.GetDataSet(oldProposedResponsible, "Name,ShortName", "");
							if (!AlfaDataSet.IsNullOrEmpty(dsOrgUnit))
							{
								string strName = dsOrgUnit.GetString(0, "Name");
								string strShortName = dsOrgUnit.GetString(0, "ShortName");
								if (strShortName != "")
									strName = strName + " (" + strShortName + ")";
								ctrlProposedOrgUnit.Data = strName;
							}
						}
						break;
				}

				// Removes unavailable types walking backwards, so RemoveAt never shifts a row not
				// yet visited; with three rows, removing index 2 and then 1 leaves index 0 valid.
				for (int i = dsTypes.Count - 1; i >= 0; --i)
					if (!dsTypes.GetBool(i, colAvailable))
						dsTypes.Rows.RemoveAt(i);
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>
		/// Writes the current Responsible's display text into the given control. It is also called
		/// directly by RefreshRoleTransitioning to refresh disabled controls. For classes other
		/// than Person or OrgaUnit the control's Data is left unchanged.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetRoleResponsible(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaReference respRef = Cntx.GetRefValue(aView.BaseReference, "Responsible");
				string className = Cntx.GetClassName(respRef);
				switch (className)
				{
					case "Person":
						aCtrl.Data = Cntx.GetStrValue(respRef, "Name");
						break;
					case "OrgaUnit":
						// Same "Name (ShortName)" format as in EnterView; if the dataset is empty,
						// nothing is written.
						AlfaDataSet dsOrgUnit = Cntx.GetDataSet(respRef, "Name,ShortName", "");
						if (!AlfaDataSet.IsNullOrEmpty(dsOrgUnit))
						{
							string strName = dsOrgUnit.GetString(0, "Name");
							string strShortName = dsOrgUnit.GetString(0, "ShortName");
							if (strShortName != "")
								strName = strName + " (" + strShortName + ")";
							aCtrl.Data = strName;
						}
						break;
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>
		/// Builds a one-column list whose rows mirror dsTypes, then adds an empty row so the role
		/// type can be cleared. It also appends the current role type if it is missing from the
		/// filtered list, so a type no longer available still displays.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetRoleTypes(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaDataSet ds = Cntx.CreateDataSet();
				ds.AddColumn("Name", AlfaValueType.Text, false);

				for (int i = 0; i < dsTypes.Count; i++)
				{
					string name = dsTypes.GetString(i, "Name");
					ds.AddEmptyRow(dsTypes[i].Reference);
					// Index i matches the row just added because the dataset starts empty and rows
					// are appended in the same order as dsTypes.
					ds.SetValue(i, "Name", name);
				}

				// add empty line
				ds.AddEmptyRow(AlfaReference.Empty);

				// OPP-3076: 등재되어 있지 않은 역할 타입
				AlfaReference refRoleType = Cntx.GetRefValue(aView.BaseReference, "RoleType");
				// Only a non-empty role type that is absent from the list is looked up by name; if
				// the lookup returns no row, the type is not appended.
				if (!refRoleType.IsEmpty && ds.Rows.IndexOf(refRoleType) == -1)
				{
					AlfaSql sql = new AlfaSelectSql("RoleType", refRoleType, "Name", "");
					AlfaDataSet dsRoleTypeName = Cntx.GetDataSet(sql);
					if (dsRoleTypeName.Count > 0)
					{
						AlfaDataSetRow newRow = ds.AddEmptyRow(refRoleType);
						ds.SetValue(newRow, "Name", dsRoleTypeName.GetString(0, "Name"));
					}
				}

				ds.Select(refRoleType, true);

				// Only the first call after EnterView sets the baseline; later calls, such as
				// those from RefreshRoleTransitioning, leave it unchanged.
				if (!bRoleTypeLoaded)
				{
					oldRoleType = refRoleType;
					bRoleTypeLoaded = true;
				}
				int ind = -1;
				if (!oldRoleType.IsEmpty)
					ind = dsTypes.Rows.IndexOf(oldRoleType);
				// The lookup uses the filtered dsTypes, not the list built above, so an appended
				// type that is not in dsTypes yields "No".
				roleTypeManageTrans = "No";

				if (ind != -1)
					roleTypeManageTrans = dsTypes.GetString(ind, "ManageTransitions");

				aCtrl.DataSet = ds;

				// When transitions are not managed, the proposed responsible controls and the
				// cancel message are hidden.
				if (String.IsNullOrEmpty(roleTypeManageTrans) || roleTypeManageTrans == "No")
				{
					IAlfaControl ctprsn = null;
					ctprsn = aView.FindControl("ProposedPerson");
					if (ctprsn != null)
						ctprsn.Visible = false;
					IAlfaControl ctorg = null;
					ctorg = aView.FindControl("ProposedOrganization");
					if (ctorg != null)
						ctorg.Visible = false;
					IAlfaControl ctrMessage = null;
					ctrMessage = aView.FindControl("CancelMessageHtml");
					if (ctrMessage != null)
						ctrMessage.Visible = false;
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>
		/// Wraps the current htmlMessage in a one-cell table; an empty message gives an empty cell.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void RefreshHtmlMessage(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				aCtrl.Data = "<dummy><table class=\"htmlviewtxt\"><tr><td>" + htmlMessage + "</td></tr></table></dummy>";
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

        /// <summary>
        /// Recomputes the three change flags and, for role types with managed transitions, looks
        /// for a running transition workflow to mention in htmlMessage.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void RefreshRoleTransitioning(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Cleared first so a message only remains when this run finds a running workflow; a
            // null control returns with the message already cleared.
            htmlMessage = "";
            if (aCtrl == null)
                return;

            bool ctrlCancelMessageRegion = true;
            try
            {
                IAlfaControl ctrOrganization = null;
                IAlfaControl ctrDropType = null;
                IAlfaControl ctrPerson = null;
                IAlfaControl ctrProposedPrsn = null;
                IAlfaControl ctrProposedOrgUnit = null;
                IAlfaControl ctrMessage = null;
                IAlfaControl ctrMessageHtml = null;

                AlfaReference refRoleType = Cntx.GetRefValue(aView.BaseReference, "RoleType");
                ctrOrganization = aView.FindControl("srchOrgaUnit");
                ctrDropType = aView.FindControl("cmbRoleType");
                ctrPerson = aView.FindControl("srchPerson");
                ctrProposedPrsn = aView.FindControl("ProposedPerson");
                ctrProposedOrgUnit = aView.FindControl("ProposedOrganization");
                ctrMessage = aView.FindControl("CancelMessage");
                ctrMessageHtml = aView.FindControl("CancelMessageHtml");
                if (ctrMessage != null)
                {
                    ctrMessage.Data = " ";
                    ctrMessage.Caption = " ";
                }

                AlfaReference refProposedResponsible = Cntx.GetRefValue(aView.BaseReference, "ProposedResponsible");
                AlfaReference refResponsible = Cntx.GetRefValue(aView.BaseReference, "Responsible");
                // Normalizes null references to Empty so the string comparisons below treat a
                // missing value and an empty one as equal.
                if (AlfaReference.IsNullOrEmpty(refRoleType)) refRoleType = AlfaReference.Empty;
                if (AlfaReference.IsNullOrEmpty(oldRoleType)) oldRoleType = AlfaReference.Empty;
                if (AlfaReference.IsNullOrEmpty(refProposedResponsible)) refProposedResponsible = AlfaReference.Empty;
                if (AlfaReference.IsNullOrEmpty(oldResponsible)) oldResponsible = AlfaReference.Empty;
                if (AlfaReference.IsNullOrEmpty(oldProposedResponsible)) oldProposedResponsible = AlfaReference.Empty;
                bRespChanged = false;
                bRoleChanged = false;
                bPropRespChanged = false;
                // For example, a responsible changed from one person to another sets bRespChanged,
                // while reselecting the original role type leaves bRoleChanged false.
                if (refResponsible.ToString() != oldResponsible.ToString()) bRespChanged = true;
                if (oldRoleType.ToString() != refRoleType.ToString()) bRoleChanged = true;
                if (oldProposedResponsible.ToString() != refProposedResponsible.ToString()) bPropRespChanged = true;

                // Without managed transitions, no cancel message is searched for, although the
                // flags above are still set for ExitView.
                if (String.IsNullOrEmpty(roleTypeManageTrans) || roleTypeManageTrans == "No")
                {
                    ctrlCancelMessageRegion = false;
                }

                // aCtrl.Data is saved and restored because aCtrl may be one of the controls
                // refreshed here, and those handlers overwrite the Data of the control passed to
                // them.
                if (roleTypeManageTrans == "Mandatory") // Mandatory 에는 담당자, 담당조직, 역할타입 변경을 못하게 바꾼다
                {
                    string strData = aCtrl.Data;
                    if (ctrPerson != null)
                    {
                        // Only acts while the control is still enabled, so repeated refreshes do
                        // not re-run the handlers.
                        if (ctrPerson.Enabled == true)
                        {
                            ctrPerson.Enabled = false;
                            OnGetRoleResponsible(aView, ctrPerson);
                        }
                    }
                    if (ctrOrganization != null)
                    {
                        if (ctrOrganization.Enabled == true)
                        {

                            ctrOrganization.Enabled = false;
                            OnGetRoleResponsible(aView, ctrOrganization);
                        }
                    }
                    if (ctrDropType != null)
                    {
                        if (ctrDropType.Enabled == true)
                        {
                            ctrDropType.Enabled = false;
                            OnGetRoleTypes(aView, ctrDropType);
                        }
                    }
                    aCtrl.Data = strData;
                }

                if (ctrMessage != null && ctrlCancelMessageRegion)
                {
                    if (bPropRespChanged || bRespChanged || bRoleChanged)
                    {
                        // 수행자 변경시 프로세스 종료 메시지
                        string message = "";
                        // The workflow name comes from the original role type, because a running
                        // transition belongs to the type the role had on entry.
                        int openIndex = dsTypes.Rows.IndexOf(oldRoleType);
                        string workflowName = "";
                        if (openIndex != -1)
                            workflowName = dsTypes.GetString(openIndex, "RoleTransitioningWorkflow");

                        // A running transition is only looked for when the role had a proposed
                        // responsible on entry and the template exists.
                        if (!String.IsNullOrEmpty(workflowName) && !AlfaReference.IsNullOrEmpty(oldProposedResponsible))
                        {
                            AlfaWorkflowTemplate wfTemplate = AlfaWorkflowManager.ReadFromDatabase(Cntx.ModelSource, workflowName);
                            if (wfTemplate != null)
                            {
                                // The query finds workflows of this template whose source artifact
                                // is the edited role and which either have a step in one of the
                                // listed states or are themselves running.
                                message += " SELECT W.NAME, W.REFSTR, WS.REFSTR AS STEP_REFSTR FROM WORKFLOW W, WORKFLOWSTEP WS ";
                                message += " 	WHERE W.REFSTR = WS.WORKFLOW  ";
                                message += " 	AND W.TEMPLATE = '" + wfTemplate.Reference.ToString() + "' AND W.SOURCEARTIFACT = '" + aView.BaseReference.ToString() + "'  ";
                                message += " 	AND WS.STATE IN ( ";
                                message += " '" + AlfaWorkflowStep.States.Started.ToString() + "', ";
                                message += " '" + AlfaWorkflowStep.States.Suspended.ToString() + "', ";
                                message += " '" + AlfaWorkflowStep.States.Suspended.ToString() + "', ";
                                message += " '" + AlfaWorkflowStep.States.Pending.ToString() + "', ";
                                message += " '" + AlfaWorkflowStep.States.Pending.ToString() + "', ";
                                message += " '" + AlfaWorkflowStep.States.Pending.ToString() + "', ";
                                message += " '" + AlfaWorkflowStep.States.Error.ToString() + "', ";
                                message += " '" + AlfaWorkflowStep.States.Expired.ToString() + "' ";
                                message += ") ";
                                message += " UNION SELECT  W.NAME, W.REFSTR, NULL AS STEP_REFSTR FROM WORKFLOW W ";
                                message += " 	WHERE W.STATE = '" + AlfaWorkflow.States.Running.ToString() + "' ";
                                message += " 	AND W.TEMPLATE = '" + wfTemplate.Reference.ToString() + "' AND W.SOURCEARTIFACT = '" + aView.BaseReference.ToString() + "'  ";

                                var ds = Cntx.ModelSource.GetDataSetSql(message);
                                // Only the first returned row is used, even if several workflows
                                // match.
                                if (ds.Count > 0)
                                {
                                    // The workflow object is built in memory only to carry the
                                    // reference, name and template for the message and link.
                                    AlfaWorkflow wflow = new AlfaWorkflow(Cntx.ModelSource);
                                    wflow.Reference = ds.GetReference(0, "REFSTR");
                                    wflow.Name = ds.GetString(0, "NAME");
                                    wflow.Template = wfTemplate;

                                    // Starts with a message naming the workflow, then replaces the
                                    // name with an application link when the reference is not
                                    // empty.
                                    var strMessage = String.Format(SolTr.Translate("This change will cancel the currently running role transition workflow({0})."), wflow.Name);
                                    if (!AlfaReference.IsNullOrEmpty(wflow.Reference))
                                    {
                                        var strView = GetObjectView(wflow.Reference, wfTemplate);
                                        var strLink = CommonUtil.CreateAppLink(Cntx.ModelSource, GPAppLinkType.ObjectView, strView, wflow.Reference, wflow.Name, true);
                                        strMessage = String.Format(SolTr.Translate("This change will cancel the currently running role transition workflow({0})."), strLink);
                                    }

                                    if (!String.IsNullOrEmpty(strMessage))
                                    {
                                        htmlMessage = strMessage;
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Resolves the view for opening the workflow. It first tries the object view from the
        /// class settings of the executing profile's view scheme, then the solution's content area
        /// for the class, and finally fixed names for Workflow and WorkflowStep. It returns "" if
        /// none apply.
        /// </summary>
        private string GetObjectView(AlfaReference aRef, AlfaWorkflowTemplate template)
        {
            if (aRef.IsEmpty)
                return "";

            string viewName = "";
            // The name may include a stereotype, and it is matched against the customizations and
            // the fixed fallback names as returned.
            string className = Cntx.ModelSource.GetClassAndStereotypeName(aRef);
            if (!string.IsNullOrWhiteSpace(template.ExecutingProfile))
            {
                AlfaUserProfile profile = Cntx.ModelSource.UserManager.ReadProfile(template.ExecutingProfile);
                if (profile != null && !string.IsNullOrWhiteSpace(profile.ViewScheme))
                {
                    AlfaViewScheme viewScheme = Cntx.ModelSource.ViewManager.GetViewScheme(profile.ViewScheme);
                    if (viewScheme != null)
                    {
                        AlfaClassCstm cstm = viewScheme.GetClassCustomization(className);
                        if (cstm != null && cstm.ClassSettings != string.Empty)
                        {
                            AlfaClassSettings settings = Cntx.ModelSource.ViewManager.GetClassSettings(cstm.Name, cstm.ClassSettings);
                            if (settings != null && !string.IsNullOrWhiteSpace(settings.ObjectView))
                            {
                                viewName = settings.ObjectView;
                            }
                        }
                    }
                }
            }

            if (viewName == "")
                viewName = Cntx.ModelSource.Solution.GetClassContentArea(className);

            if (viewName == "")
            {
                if (className == "Workflow")
                    viewName = "WF_ObjectView";
                else if (className == "WorkflowStep")
                    viewName = "WFS_ObjectView";
            }

            return viewName;
        }


        /// <summary>
        /// Runs only when the view is left with bRes true. Validation runs inside try; the workflow
        /// cancellation and clearing in finally only run if validation threw nothing.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void ExitView(IAlfaView aView, bool bRes)
        {
            bool bCheckEcexeption = false;
            if (!bRes)
                return;

            // Counts changed values. For example, proposed responsible and role type both changed
            // gives 2 and is rejected, while responsible and role type both changed also gives 2
            // but passes because bPropRespChanged is false.
            int iChgCnt = 0;
            try
            {
                if (bRespChanged) iChgCnt++;
                if (bRoleChanged) iChgCnt++;
                if (bPropRespChanged) iChgCnt++;

                string strErrMessage = SolTr.Translate("Changes in Role Type or Responsible are not allowed while changing the Proposed Responsible");
                if (bPropRespChanged == true && iChgCnt > 1)
                    throw new AlfaSolutionException(strErrMessage);

                // Returning here still runs the finally block, so cancellation can happen even
                // without a role type.
                AlfaReference refRoleType = Cntx.GetRefValue(aView.BaseReference, "RoleType");
                if (refRoleType.IsEmpty)
                    return;

                // A role type not in the filtered dsTypes skips all duplicate checks.
                int ind = dsTypes.Rows.IndexOf(refRoleType);
                if (ind != -1)
                {
                    string roleTypeName = dsTypes.GetString(ind, "Name");
                    bool bAllowDuplicated = dsTypes.GetBool(ind, "AllowDuplicated");
                    bool bMultiple = dsTypes.GetBool(ind, colPlurality);
                    AlfaReference refRespons = Cntx.GetRefValue(aView.BaseReference, "Responsible");
                    if (refRespons.IsEmpty)
                        return;

                    // The class id is used in a TYPEOF filter, so the single-role check counts
                    // roles whose responsible has the same class as this one.
                    int classId = Cntx.GetClassId(Cntx.GetClassName(refRespons));

                    // A non-plural role type allows only one role of this type per object and
                    // responsible class.
                    if (!bMultiple)
                    {
                        string strMessage = string.Format(SolTr.Translate("Creation of multiple roles is not permitted for role type {0}."), roleTypeName);
                        strMessage += "\r\n";
                        strMessage += SolTr.Translate("Please select another role type.");

                        AlfaSql sqlWhere = new AlfaSql("Role", "Responsible");
                        sqlWhere.Where = "(AND RoleType Contains '" + refRoleType + "' Responsible TYPEOF '" + classId + "' Object Contains '" + objRef + "' )";
                        AlfaDataSet ds = Cntx.GetDataSet(sqlWhere);

                        if (!bAllowDuplicated)
                        {
                            // For example, if editing role R and the query returns only R, saving
                            // passes; if it returns another role S, or two roles, it is rejected.
                            if (ds.Count > 1)
                            {
                                throw new AlfaSolutionException(strMessage);
                            }
                            else if (ds.Count == 1)
                            {
                                AlfaReference itemRef = ds[0].Reference;
                                if (!itemRef.Equals(aView.BaseReference))
                                {
                                    throw new AlfaSolutionException(strMessage);
                                }
                            }
                        }
                        else
                        {
                            // With duplicates allowed, other roles may exist only for the same
                            // responsible; responsibles [P, P, Q] become [P, Q], and removing P
                            // leaves [Q], which rejects.
                            AlfaRefArray exceptionRespons = ds.GetColumnRefArray("Responsible");
                            exceptionRespons.RemoveDuplications();
                            exceptionRespons.Remove(refRespons);

                            if (exceptionRespons.Count > 0)
                            {
                                throw new AlfaSolutionException(strMessage);
                            }
                        }
                    }
                    else
                    {
                        // A plural type allows several roles but, unless duplicates are allowed,
                        // not a second role with the same type, responsible and object.
                        if (!bAllowDuplicated)
                        {
                            AlfaSql sqlWhere2 = new AlfaSql("Role", "");
                            sqlWhere2.Where = "(AND RoleType Contains '" + refRoleType + "' Responsible Contains '" + refRespons + "' Object Contains '" + objRef + "' )";
                            AlfaDataSet ds2 = Cntx.GetDataSet(sqlWhere2);
                            if (ds2.Count > 0)
                            {
                                // Passes when the matching role is the one being edited.
                                if (!ds2.GetRowsReferences().Contains(aView.BaseReference))
                                    throw new AlfaSolutionException(SolTr.Translate("The specified role already exists."));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Marks the failure so the finally block skips cancellation; only the message text
                // reaches the view.
                bCheckEcexeption = true;
                aView.ErrorState.SetError(ex.Message);
            }
            finally
            {
                if (!bCheckEcexeption)
                {
                    try
                    {
                        // 수행자 변경시 프로세스 종료 메시지(1. 수행자가 기본 역할처리자가 아닐 경우 2. Responsible 지정)
                        if (iChgCnt > 0)
                        {
                            // When something other than the proposed responsible changed, Empty is
                            // passed to CancelWF, so a transition started for the original
                            // proposed responsible is cancelled.
                            AlfaReference refProposedResponsible = Cntx.GetRefValue(aView.BaseReference, "ProposedResponsible");
                            if (!bPropRespChanged && iChgCnt > 0)
                            {
                                refProposedResponsible = AlfaReference.Empty;
                            }
                            CancelWF(refProposedResponsible, aView.BaseReference);
                            if (bPropRespChanged)
                            {
                                if (roleTypeManageTrans == "Optional" || roleTypeManageTrans == "Mandatory")
                                {
                                    AlfaReference refType = Cntx.GetRefValue(aView.BaseReference, "RoleType");
                                    int idx = -1;
                                    if (!refType.IsEmpty)
                                        idx = dsTypes.Rows.IndexOf(refType);

                                    if (idx != -1)
                                    {
                                        if (AlfaReference.IsNullOrEmpty(oldProposedResponsible)) oldProposedResponsible = AlfaReference.Empty;
                                        if (AlfaReference.IsNullOrEmpty(refProposedResponsible)) refProposedResponsible = AlfaReference.Empty;

                                        string strManageTrans = dsTypes.GetString(idx, "RoleTransitioningWorkflow");
                                    }
                                }
                            }

                            if (!bPropRespChanged && iChgCnt > 0)
                            {
                                // The proposed responsible is cleared whenever the responsible or
                                // role type changed without the proposed responsible changing.
                                Cntx.ClearValue(aView.BaseReference, "ProposedResponsible");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        aView.ErrorState.SetError(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Cancels running transition workflows of the original role type's template for the base
        /// object. It does so only when an original role type and an original proposed responsible
        /// exist and the new proposed responsible differs; for example, original P and new Empty
        /// cancels, while original P and new P returns.
        /// </summary>
        private void CancelWF(AlfaReference aProposedResponsible, AlfaReference aBaseObject)
        {
            if (AlfaReference.IsNullOrEmpty(oldRoleType)) return;
            // Normalized so that the string comparison treats null and Empty alike.
            if (AlfaReference.IsNullOrEmpty(oldProposedResponsible)) oldProposedResponsible = AlfaReference.Empty;
            if (AlfaReference.IsNullOrEmpty(aProposedResponsible)) aProposedResponsible = AlfaReference.Empty;
            if (aProposedResponsible.ToString() == oldProposedResponsible.ToString() || AlfaReference.IsNullOrEmpty(oldProposedResponsible))
                return;

            // open wfInterimResp
            int openIndex = dsTypes.Rows.IndexOf(oldRoleType);
            // If the original role type is not in the filtered dsTypes, nothing is cancelled.
            if (openIndex == -1) return;

            string workflowName = dsTypes.GetString(openIndex, "RoleTransitioningWorkflow");
            AlfaWorkflowTemplate wfTemplate = AlfaWorkflowManager.ReadFromDatabase(Cntx.ModelSource, workflowName);
            if (wfTemplate == null) return;

            AlfaWorkflowManager.CancelRunningWorkflowsForExistingObject(Cntx.ModelSource, wfTemplate, aBaseObject, null);
        }
    }
}
