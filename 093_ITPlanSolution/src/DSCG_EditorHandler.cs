/*
 * Backs the editor for a discussion group, which is a root group when its Root reference is empty
 * and a subgroup otherwise. OnEnterView decides which case applies, records the root's Name and
 * GroupType, and hides or disables controls to match. The OnGetControlData handlers fill the
 * class-name, status and template lists from stored attribute values. OnExitView validates the
 * state lists, then either copies a changed root Name or GroupType to the subgroups or rejects a
 * subgroup whose class name is already used under the same root, using the fields set on entry.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class DSCG_EditorHandler : ArtifactEditorHandler
	{
		/// <summary>
		/// Value of the group's Root attribute. It is empty for a root group, and for a subgroup it
		/// scopes the duplicate class-name query in OnExitView.
		/// </summary>
		private AlfaReference rootRef = AlfaReference.Empty;
		
		private bool bRootGroup = false;
		/// <summary>
		/// Name and GroupType as they stood when a root group's view opened. OnExitView compares
		/// the saved values against these to decide whether subgroups need updating.
		/// </summary>
		private string groupName = "";
		private string groupType = "";

		DiscussionGroupManager dgm;

        public DSCG_EditorHandler()
        {
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView) 
        {
            base.OnEnterView(aView);

            if (aView.ErrorState.IsError)
                return;

            try
            {
				// dgm is assigned only here, after the error check above, and both OnGetClassNames
				// and OnExitView use it.
				dgm = new DiscussionGroupManager(Cntx);
				rootRef = Cntx.GetRefValue(aView.BaseReference, "Root");
				bRootGroup = rootRef.IsEmpty;

				IAlfaControl ctrl = null;

				if (bRootGroup)
				{
					groupName = Cntx.GetStrValue(aView.BaseReference, "Name");
					groupType = Cntx.GetStrValue(aView.BaseReference, "GroupType");

					// A new root group with no type defaults to the first item of the
					// DiscussionGroupType enum, and that value is written back to the instance. If
					// the enum is missing or empty, the type stays blank.
					if(Cntx.IsInstanceNew(aView.BaseReference) && groupType == "")
                    {
						AlfaEnum aEnum = Cntx.ModelSource.EnumManager.FindEnum("DiscussionGroupType");

						if (aEnum != null && aEnum.Items.Count > 0)
						{
							groupType = aEnum.Items[0].NativeValue;
							Cntx.PutValue(aView.BaseReference, "GroupType", groupType);
						}
					}
					// Class name, status lists and profile are hidden for a root group. Each
					// lookup tolerates a control that is absent from the view.
					ctrl = aView.FindControl("cmbClassName");
					if(ctrl != null)
                    {
						ctrl.Visible = false;
                    }
                    ctrl = aView.FindControl("clbArtifactStatuses");
                    if(ctrl != null)
                    {
						ctrl.Visible = false;
                    }
					ctrl = aView.FindControl("clbContributionStatuses");
					if (ctrl != null)
					{
						ctrl.Visible = false;
					}
					ctrl = aView.FindControl("cmbProfile");
					if(ctrl != null)
                    {
						ctrl.Visible = false;
                    }
				}
				else
				{
					// A subgroup's Name and GroupType are overwritten from its root when the root
					// is saved, so they are made read-only here.
					ctrl = aView.FindControl("edtName");
					if (ctrl != null)
						ctrl.Enabled = false;

					ctrl = aView.FindControl("cmbType");
					if (ctrl != null)
						ctrl.Enabled = false;
				}
			}
            catch (Exception anErrException)
            {
                aView.ErrorState.Set(anErrException, AppError.Error);
            }
        }
		
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetClassNames(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaStrArray sa = GetClassNames();

				string sClassName = Cntx.GetStrValue(aView.BaseReference, "ClassName");

				// A blank stored class name defaults to the first configured one, or stays blank
				// if there are none, and is saved back. A non-blank name not in the list is
				// appended so it still appears and stays selected.
				if(!sa.Contains(sClassName))
                {
					if(sClassName == "")
                    {
						if (sa.Count > 0)
							sClassName = sa[0];
						Cntx.PutValue(aView.BaseReference, "ClassName", sClassName);
                    }
					else
                    {
						sa.Add(sClassName);
					}
				}

				AlfaDataSet ds = dgm.CreateClassCaptionsDataSet(sa);
				ds.Select(sClassName, true);

				aCtrl.DataSet = ds;
			}
			catch (Exception anErr)
			{
				aView.ErrorState.Set(anErr, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetArtifactStatusesSet(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				string sClassName = Cntx.GetStrValue(aView.BaseReference, "ClassName");

				// With no class name, or a class with no status set, no data set is assigned to
				// the control.
				if (sClassName != "")
                {
					AlfaStrArray arStatusSet = Cntx.ReleaseStatusManager.GetObjectStatusSet(sClassName);

                    if (arStatusSet.Count > 0)
                    {
						AlfaDataSet ds = Cntx.CreateStringDataSet(arStatusSet, true, false, false);

						string sStat = Cntx.GetStrValue(aView.BaseReference, "ArtifactStatuses");						

						AlfaStrArray sa = new AlfaStrArray();
						// The stored ArtifactStatuses text is split into items, and each item is
						// marked selected in the status list.
						sa.SetFromText(sStat);

						for (int ii = 0; ii < sa.Count; ii++)
						{
							ds.Select(sa[ii], true);
						}

						aCtrl.DataSet = ds;
					}
				}
			}
			catch (Exception anErr)
			{
				aView.ErrorState.Set(anErr, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetContributionStatusesSet(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				string sClassName = Cntx.GetStrValue(aView.BaseReference, "ClassName");

				if (sClassName != "")
                {
					AlfaStrArray arStatusSet = Cntx.ReleaseStatusManager.GetObjectStatusSet(sClassName);
					
					if(arStatusSet.Count > 0)
                    {
						AlfaDataSet ds = Cntx.CreateStringDataSet(arStatusSet, true, false, false);

						string sStat = Cntx.GetStrValue(aView.BaseReference, "ContributionStatuses");

						AlfaStrArray sa = new AlfaStrArray();
						sa.SetFromText(sStat);

						for (int ii = 0; ii < sa.Count; ii++)
						{
							ds.Select(sa[ii], true);
						}

						aCtrl.DataSet = ds;
					}
				}
			}
			catch (Exception anErr)
			{
				aView.ErrorState.Set(anErr, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetTextTemplates(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaDataSet ds = GetTextTemplatesDataSet();

				string sTemplName = Cntx.GetStrValue(aView.BaseReference, "ActivationTemplate");

				ds.Select(sTemplName, true);

				aCtrl.DataSet = ds;
			}
			catch (Exception anErr)
			{
				aView.ErrorState.Set(anErr, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public override void OnExitView(IAlfaView aView, bool bRes)
		{
			base.OnExitView(aView, bRes);

			if (aView.ErrorState.IsError)
				return;

			// Checks and updates run only when the view closes with a positive result and the base
			// handler reported no error.
			if (bRes)
			{
				try
				{
					string sActiveStates = Cntx.GetStrValue(aView.BaseReference, "ActivityStates");
					string sInactiveStates = Cntx.GetStrValue(aView.BaseReference, "InactiveStates");

					// The two state lists must be both blank or both filled. A one-sided entry
					// throws, and the catch below puts the message into the view's error state.
					if (sActiveStates != "" || sInactiveStates != "")
					{
						if (sActiveStates != "" && sInactiveStates == "")
							throw new AlfaSolutionException(SolTr.Translate("One or more values entered in the Discussion Activity States field must be entered in the Inactive States field."));
						if (sActiveStates == "" && sInactiveStates != "")
							throw new AlfaSolutionException(SolTr.Translate("You must define the discussion activity states in the Discussion Activity States field."));
						AlfaStrArray saActive = new AlfaStrArray();
						saActive.SetFromText(sActiveStates);

						AlfaStrArray saInactive = new AlfaStrArray();
						saInactive.SetFromText(sInactiveStates);

						string sNotFound = "";

						// Every non-blank inactive state must also be an active state. Missing
						// ones are quoted and space-separated: active [Open, Closed] with inactive
						// [Closed, Done, Held] gives 'Done' 'Held'.
						for(int ii=0; ii<saInactive.Count; ii++)
                        {
							string sName = saInactive[ii];

							if(sName != "" && !saActive.Contains(sName))
                            {
								if (sNotFound != "")
									sNotFound += " ";

								sNotFound += "'" + sName + "'";
							}
                        }

						if(sNotFound != "")
							throw new AlfaSolutionException(string.Format(SolTr.Translate("The following inactive states could not be found in the Discussion Activity States field: {0}. In the Discussion Activity States field you must enter one or more values in the Inactive States field."), sNotFound));

						// Blank entries are removed by walking backward, so RemoveAt never shifts
						// an item not yet visited. The cleaned lists are then saved back.
						for (int ii = saActive.Count - 1; ii >= 0; ii--)
						{
							if (saActive[ii] == "")
                            {
								saActive.RemoveAt(ii);
                            }
						}

						for (int ii = saInactive.Count - 1; ii >= 0; ii--)
						{
							if (saInactive[ii] == "")
                            {
								saInactive.RemoveAt(ii);
                            }
						}

						Cntx.PutValue(aView.BaseReference, "ActivityStates", saActive.ToText());
						Cntx.PutValue(aView.BaseReference, "InactiveStates", saInactive.ToText());
					}

					if (bRootGroup)
					{
						// If the group name has been changed we must change the name for all subgroups.
						// In addition, if the type of the discussion group has been changed, we 
						// have to change the Group Type attribute for the subgroups as well.

						string lname = Cntx.GetStrValue(aView.BaseReference, "Name");
						string lgroupType = Cntx.GetStrValue(aView.BaseReference, "GroupType");

						if(groupName != lname || groupType != lgroupType)
                        {
							AlfaUpdateSql upd = new AlfaUpdateSql("DiscussionGroup");
							
							// Nothing runs unless Name or GroupType differs from the entry values.
							// The update targets every DiscussionGroup whose Root contains this
							// group's reference.
							upd.Where = "Root Contains " + aView.BaseReference.ToSqlString();

							// Single quotes are doubled so the values fit inside the N'...'
							// literals; for example, Dev's Team becomes Dev''s Team.
							lname = lname.Replace("'", "''");
							lgroupType = lgroupType.Replace("'", "''");

							upd.Update = "Name = N'" + lname + "', GroupType = N'" + lgroupType + "'";

							Cntx.ModelSource.ExecuteCommandSql(upd);
						}
					}
					else
                    {
						// Find other subgroups and check that this class name has not been registered already

						string sClass = Cntx.GetStrValue(aView.BaseReference, "ClassName");
						string sClass2 = sClass.Replace("'", "''");

						AlfaSql sql = new AlfaSql("DiscussionGroup", "", "");
						sql.Where = "(AND Root Contains " + rootRef.ToSqlString() + " ClassName = '" + sClass2 + "')";
						
						AlfaDataSet ds = Cntx.GetDataSet(sql);
						if(ds.Count > 0)
                        {
							bool bSet = true;							

							// A single match that is this very group is allowed. Any other single
							// match, or two or more matches, throws with the class caption.
							if (ds.Count == 1)
							{
								AlfaReference obj = ds[0].Reference;

								if (obj.Equals(aView.BaseReference))
									bSet = false;
							}
							if(bSet)
								throw new AlfaSolutionException(string.Format(SolTr.Translate("Discussion group already exists for {0}."), dgm.GetClassCaption(sClass)));
						}
					}
				}
				catch (Exception e)
				{
					aView.ErrorState.Set(e, AppError.Error);
				}
			}
		}

		/// <summary>
		/// Template names registered for DSC_Activation are resolved, and unresolvable ones are
		/// skipped. Each row stores the template name as its value and the caption for the model's
		/// culture as its displayed text.
		/// </summary>
		AlfaDataSet GetTextTemplatesDataSet()
		{
			AlfaStrArray arTemplNames = Cntx.ModelSource.ViewManager.GetTextTemplateNames("DSC_Activation");

			AlfaTextTemplateArray arTempl = new AlfaTextTemplateArray(arTemplNames.Count);

			for (int ii = 0; ii < arTemplNames.Count; ii++)
			{
				AlfaTextTemplate tmpl = Cntx.ModelSource.ViewManager.GetTextTemplate(arTemplNames[ii]);

				if (tmpl != null)
					arTempl.Add(tmpl);
			}

			AlfaDataSet ds = Cntx.CreateDataSet("", "");

			ds.AddColumn("Name", AlfaValueType.String, false);

			string mmCulture = new AlfaMMCulture(Cntx.ModelSource.MMCulture).Name;

			for (int ii = 0; ii < arTempl.Count; ii++)
			{
				AlfaTextTemplate tmpl = arTempl[ii];

				string translated_Name = tmpl.GetLocaleCaption(mmCulture);

				AlfaDataSetRow row1 = ds.AddEmptyRow();
				row1[0].Set(tmpl.Name);
				row1[0].TranslatedDatum = translated_Name;
			}

			// Sorting happens before the row is inserted at index 0, so that row stays first
			// instead of being sorted in.
			ds.SortByColumn("Name");

			ds.InsertRow(0);

			return ds;
		}

		/// <summary>
		/// Each configured class yields ClassName, or ClassName:Stereotype when a stereotype is
		/// set; for example, Requirement with stereotype Epic gives Requirement:Epic.
		/// </summary>
		AlfaStrArray GetClassNames()
		{
			AlfaStrArray res = new AlfaStrArray();

			AlfaSql sql = new AlfaSql("ClassConfiguration", "ClassName,Stereotype,ShowName", "ShowName");
			AlfaDataSet ds = Cntx.GetDataSet(sql);

			for (int ii = 0; ii < ds.Count; ii++)
			{
				string cname = ds.GetString(ii, "ClassName");
				string str = ds.GetString(ii, "Stereotype", false);

				if (str != "")
                {
					cname += ":" + str;
				}
				res.Adjoin(cname);
			}

			return res;
		}
	}
}
