/*
 * Adapts a workflow template for a property grid. It decides which members are shown or enabled,
 * checks edits before passing them on, and supplies drop-down values and collection-editor
 * contents. The constructor sets member visibility from the template's manual start, plan state,
 * e-mail notification and automatic start flags, then refreshes the grid. ChangeMember re-runs the
 * same visibility and enabling logic using the incoming value before calling base.ChangeMember, so
 * the grid reacts to the new value. The drop-down members are named in three places
 * (HasMemberCollection, IsMemberCollectionExclusive and GetMemberCollection), which must stay in
 * step. Their lists come from vm, templates and cats, which are captured once when the descriptor
 * is built.
 */
using System;
using System.Collections;
using System.ComponentModel;

using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;


namespace ZendeLin
{
	/// <summary>Descriptor of the workflow template.</summary>
	public class AlfaWorkflowDescriptor : AlfaObjDescriptor
	{
		/// <summary>
		/// Taken from ms.ViewManager in the constructor; it supplies the visualization items for
		/// StepTemplate and the text templates for the e-mail template drop-downs.
		/// </summary>
		private AlfaViewManager vm;
        /// <summary>
        /// The collection passed to the constructor. It is dereferenced without a null check when
        /// Name is edited and when the Group list is built, so it must be non-null for those paths.
        /// </summary>
        private AlfaWorkflowTemplateArray templates = null;
        /// <summary>
        /// The empty array assigned here is replaced in the constructor by the sorted workflow
        /// categories with a blank first entry. That list is then returned as-is for Category, so
        /// categories added later appear only in a newly built descriptor.
        /// </summary>
        private AlfaStrArray cats = new AlfaStrArray();
        /// <summary>
		/// Constructor of the descriptor of the workflow template.
		/// </summary>
		/// <param name="aGrid">Grid, the property inspector.</param>
		/// <param name="anObj">Object, the workflow template.</param>
		/// <param name="allTemplates">Collection, the list of all workflow templates.</param>
		public AlfaWorkflowDescriptor(IAlfaPropertyGrid	aGrid, 
			AlfaWorkflowTemplate anObj,
			AlfaWorkflowTemplateArray allTemplates)
			: base(aGrid, anObj, 
			"Workflow Definition",
			"ZendeLin.AlfaWorkflowDesignTemplate,ZendeLin", true, null)
		{
			// This reads ms after the base constructor has run, and keeps the view manager for
			// later drop-down queries.
			this.vm = ms.ViewManager;
			this.templates = allTemplates;
			// In light design mode the XmlDesignDef member is hidden. A missing member is ignored.
			if (IsDesignLight)
			{
				AlfaMemberDescriptor md = FindMember("XmlDesignDef");
				if (md != null)
					md.Visible = false;
			}

			// The three calls below set up the grid from the template's stored flags.
			// EnableByState sets IsEnabled while the other two set Visible, so they do not
			// overwrite each other.
			EnableByManualStart(anObj.ManualStart);
			EnableByState(anObj.IsPlan);
			EnableByUseEMailNotification(anObj.UseEMailNotification);

            // The same EnableQueryMembers call, with the same three member names, is repeated in
            // ChangeMember for AutomaticalStart, State and both SQL members. The query members
            // must get the same inputs everywhere, or they drift out of sync.
            AlfaObjDescriptorHelpers.EnableQueryMembers(this, anObj.AutomaticalStart, anObj.State == AlfaWorkflowTemplate.States.Plan,
                anObj.BaseObjectsSql, "BaseObjectsSql", "BaseObjectsAlfaSql_Design", "BaseObjectsNativeSql_Design");
            AlfaObjDescriptorHelpers.EnableQueryMembers(this, anObj.AutomaticalStart, anObj.State == AlfaWorkflowTemplate.States.Plan,
                anObj.SourceObjectsSql, "SourceObjectsSql", "SourceObjectAlfaSql_Design", "SourceObjectNativeSql_Design");

            // Categories are read once per descriptor instance.
            cats = MMUseCaseManager.GetAllCategories(ms, MMUseCaseManager.Scopes.Workflow);
            // Sorting happens before the insert so that the blank entry stays at index 0 and is
            // not sorted into the list.
            cats.Sort();
            cats.Insert(0, "");

            // The refresh makes the visibility and enabled changes made above appear in the
            // inspector.
            grid.Refresh();
		}

		/// <summary>Sets the specified member item to read only.</summary>
		/// <param name="bFlag">Flag, determine the status of the Member's items.</param>
		protected void EnableByState(bool bFlag)
		{
			// Only members whose IsEditable_CanChange is true are touched. The others keep
			// whatever enabled state they already have.
			for (int i = 0; i < Members.Count; i++)
			{
				AlfaMemberDescriptor md = (AlfaMemberDescriptor)Members[i];
				if (md.IsEditable_CanChange)
				{
					// State is never disabled here. If it were, leaving Plan would lock the State
					// member, and the template could not be switched back to Plan from the grid.
					if (md.Name != "State")
						md.IsEnabled = bFlag;
					// A member whose Data is a nested descriptor passes bFlag on to that
					// descriptor's members as well.
					if (md.Data is AlfaObjDescriptor)
                    {
						((AlfaObjDescriptor)md.Data).SetMemberEnabled("", bFlag, true);
                        // For TechInfo, the Workspaces member is set again after the nested call,
                        // this time from the license setting instead of bFlag. Because it runs
                        // second, the license value wins. It is skipped when there is no license
                        // manager.
                        if (String.Equals(md.Name, "TechInfo", StringComparison.OrdinalIgnoreCase) && ms.LicenseManager != null)
                        {
                            ((AlfaObjDescriptor)md.Data).SetMemberEnabled("Workspaces", ms.LicenseManager.SupportWorkspace_Design);
                        }
                    }

				}
			}

			// Every method descriptor follows bFlag with no exceptions, unlike members.
			for (int i = 0; i < Methods.Count; i++)
				((AlfaMethodDescriptor)Methods[i]).IsEnabled = bFlag;
		}

		/// <summary>Determines the availability of based on their automatic or manual activation.</summary>
		/// <param name="bFlag">Flag, determine the status of the Member's items.</param>
		protected void EnableByManualStart(bool bFlag)
		{
			// Profiles and UserGroups are shown only when the template starts manually. A member
			// that is not found is skipped.
			AlfaMemberDescriptor md = FindMember("Profiles");
			if (md != null)
				md.Visible = bFlag;

			md = FindMember("UserGroups");
			if (md != null)
				md.Visible = bFlag;
		}

		/// <summary>Determines the availability of based on whether or not email notification.</summary>
		/// <param name="bFlag">Flag, determine the status of the Member's items.</param>
		protected void EnableByUseEMailNotification(bool bFlag)
		{
			// When notification is off, the executing profile, the listed e-mail templates, and
			// the notification subject and address are hidden. EMailTemplateByEnterStep and
			// EMailTemplateByEnterStepFromRefuse are not toggled here.
			AlfaMemberDescriptor md = FindMember("ExecutingProfile");
			if (md != null)
				md.Visible = bFlag;

			md = FindMember("EMailTemplateByPause");
			if (md != null)
				md.Visible = bFlag;

			md = FindMember("EMailTemplateByWithdraw");
			if (md != null)
				md.Visible = bFlag;

			md = FindMember("EMailTemplateByResume");
			if (md != null)
				md.Visible = bFlag;

			md = FindMember("EMailTemplateByRefuse");
			if (md != null)
				md.Visible = bFlag;

			md = FindMember("EMailTemplateByDelegate");
			if (md != null)
				md.Visible = bFlag;

			md = FindMember("EMailTemplateByEscalate");
			if (md != null)
				md.Visible = bFlag;

            md = FindMember("EMailTemplateByReminder");
            if (md != null)
                md.Visible = bFlag;

			md = FindMember("EMailTemplateByReminderAlert");
			if (md != null)
				md.Visible = bFlag;

			md = FindMember("EMailTemplateByFinish");
			if (md != null)
				md.Visible = bFlag;

			md = FindMember("EMailTemplateByChangeOwner");
			if (md != null)
				md.Visible = bFlag;

			md = FindMember("NotificationSubject");
			if (md != null)
				md.Visible = bFlag;

			md = FindMember("NotificationEMail");
			if (md != null)
				md.Visible = bFlag;
		}

		/// <summary>
		/// Returns with the name of the asssembly containing the class associated with the editor.
		/// </summary>
		/// <returns>String, the name of the asssembly containing the class associated with the editor.</returns>
		protected override string GetAssemblyName()
		{
			// This casts the base object. It throws InvalidCastException if the descriptor wraps
			// anything other than an AlfaWorkflowTemplate.
			return ((AlfaWorkflowTemplate)baseObject).AssemblyName;
		}

		/// <summary>
		/// Returns with the name of the class associated with the editor.
		/// </summary>
		/// <returns>String, the name of the class associated with the editor.</returns>
		protected override string GetAssemblyClass()
		{
			return ((AlfaWorkflowTemplate)baseObject).AssemblyClass;
		}


		/// <summary>
		/// Modifies the property value.
		/// </summary>
		/// <param name="md">MemberDescriptor, the member set to add to the template.</param>
		/// <param name="aVal">Object, the new value.</param>
		/// <returns>Boolean, true if the modification is successfull.</returns>
		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			// Each case checks or reacts to the incoming value before base.ChangeMember stores it.
			// An exception thrown in any case stops the change, because the base call is then
			// never reached.
			string pName = md.Name;
			switch (pName)
			{
				case "Name":
                    // The new name is checked by MMDesignUtils.CheckName first and then checked
                    // against the template collection for duplicates.
                    string s = (string)aVal;
                    MMDesignUtils.CheckName(s, false, 128);

					// A name already in the collection given to the constructor is rejected with
					// an ArgumentException that carries the name.
					if (templates.Contains(s))
						throw new System.ArgumentException(
                            Tr.Translate("A workflow template with the same name already exists. Please define a unique name for the selected workflow template."), s);

					break;
				case "AutomaticalStart":
					{
						// The new AutomaticalStart value comes from aVal, because the template
						// still holds the old one. The plan state and SQL text are read from the
						// template.
						AlfaWorkflowTemplate at = (AlfaWorkflowTemplate)BaseObject;
                        AlfaObjDescriptorHelpers.EnableQueryMembers(this, (bool)aVal, at.State == AlfaWorkflowTemplate.States.Plan,
                            at.BaseObjectsSql, "BaseObjectsSql", "BaseObjectsAlfaSql_Design", "BaseObjectsNativeSql_Design");
                        AlfaObjDescriptorHelpers.EnableQueryMembers(this, (bool)aVal, at.State == AlfaWorkflowTemplate.States.Plan,
                            at.SourceObjectsSql, "SourceObjectsSql", "SourceObjectAlfaSql_Design", "SourceObjectNativeSql_Design");
                        break;
					}
				case "State":
					{
						AlfaWorkflowTemplate at = (AlfaWorkflowTemplate)BaseObject;
						// The new state is used because the object still holds the old value
						// until base.ChangeMember runs below.
						bool isPlan = aVal != null && aVal.ToString() == AlfaWorkflowTemplate.States.Plan.ToString();
						// The whole grid is enabled or disabled by the new state. For example,
						// switching away from Plan disables every changeable member except State.
						EnableByState(isPlan);
						// The query members are recomputed with the new plan flag and the current
						// AutomaticalStart value and SQL.
						AlfaObjDescriptorHelpers.EnableQueryMembers(this, at.AutomaticalStart, isPlan,
							at.BaseObjectsSql, "BaseObjectsSql", "BaseObjectsAlfaSql_Design", "BaseObjectsNativeSql_Design");
						AlfaObjDescriptorHelpers.EnableQueryMembers(this, at.AutomaticalStart, isPlan,
							at.SourceObjectsSql, "SourceObjectsSql", "SourceObjectAlfaSql_Design", "SourceObjectNativeSql_Design");
						break;
					}
				case "ManualStart":
					EnableByManualStart((bool)aVal);
					break;
				case "UseEMailNotification":
					EnableByUseEMailNotification((bool)aVal);
					break;
				case "BaseObjectsSql":
                    {
                        // A non-editable SQL member raises an exception instead of being stored.
                        if (md.IsEditable_CanChange)
                        {
                            string sql = (string)aVal;
                            // The SQL is checked before anything else. If the check throws, the
                            // value is not stored and visibility is left unchanged.
                            AlfaSql.CheckSql(this.ms, sql, false);

                            AlfaWorkflowTemplate at = (AlfaWorkflowTemplate)BaseObject;
                            // The query members are recomputed from the new SQL text, because the
                            // template still holds the old text.
                            AlfaObjDescriptorHelpers.EnableQueryMembers(this, at.AutomaticalStart, 
                                at.State == AlfaWorkflowTemplate.States.Plan,(string)aVal, "BaseObjectsSql", "BaseObjectsAlfaSql_Design", "BaseObjectsNativeSql_Design");
                        }
                        else
                            throw new Exception(String.Format(Tr.Translate("Member '{0}' cannot be changed."), md.DisplayName));

                        break;
                    }
				case "SourceObjectsSql":
                    {
                        if (md.IsEditable_CanChange)
                        {
                            string sql = (string)aVal;
                            AlfaSql.CheckSql(this.ms, sql, false);

                            AlfaWorkflowTemplate at = (AlfaWorkflowTemplate)BaseObject;
                            AlfaObjDescriptorHelpers.EnableQueryMembers(this, at.AutomaticalStart,
                                at.State == AlfaWorkflowTemplate.States.Plan, (string)aVal, "SourceObjectsSql", "SourceObjectAlfaSql_Design", "SourceObjectNativeSql_Design");
                        }
                        else
                            throw new Exception(String.Format(Tr.Translate("Member '{0}' cannot be changed."), md.DisplayName));

                        break;
                    }
                // A comma-separated string is split, and every part must match a property group
                // name exactly (case-sensitive). The first unknown name throws. For example,
                // "A,B,A" passes only if A and B both exist, and is then reduced to its distinct
                // names.
                case "PreviewPropertyGroup":
                    if (aVal is String)
                    {
                        AlfaPropertyGroupArray pga = ms.ClassModelManager.PropertyGroups;
                        AlfaStrArray parts = new AlfaStrArray((string)aVal, ",");
                        for (int i = 0; i < parts.Count; i++)
                        {
                            AlfaPropertyGroup p = pga.Find(x => x.Name == parts[i]);
                            if (p == null)
                            {
                                throw new AlfaException(String.Format(Tr.Translate((AlfaError.MM_INVALID_PROPERTY_GROUP)), parts[i]));
                            }
                        }
                        parts.RemoveDuplications();
                        // The split array replaces the string, so the base stores an AlfaStrArray
                        // instead of the raw text.
                        aVal = parts;
                    }
                    break;

            }

            // The grid is refreshed before the value is committed, so the visibility changes from
            // the cases above are shown.
            grid.Refresh();

			// The result comes from the base, which performs the actual assignment.
			return base.ChangeMember(md, aVal);
		}

		/// <summary>
		/// Attributes the description of the member, whether it is called in the drop-down list of choice.
		/// </summary>
		/// <param name="md">MemberDescriptor, the member.</param>
		/// <returns>Boolean, true if the member is the element of the drop-down list.</returns>
		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
            // Members of a nested WorkflowButtonInfo object only offer a list for
            // VisibilityAsString. Their other members fall through to the base.
            if (md.Owner.BaseObject is WorkflowButtonInfo)
            {
                if (md.Name == "VisibilityAsString")
                {
                    return true;
                }
            }
            else
            {
                if (md.Name == "StepTemplate")
                    return true;
                if (md.Name == "VisualizationContentArea")
                    return true;
                if (md.Name == "StartBaseClass")
                    return true;
                if (md.Name == "SourceBaseClass")
                    return true;
                if (md.Name == "Group")
                    return true;
                if (md.Name == "ExecutingProfile")
                    return true;
                if (md.Name == "FirstStepName")
                    return true;
                if (md.Name == "InitStepName")
                    return true;
                if (md.Name == "StartStepForExistingObject")
                    return true;
                if (md.Name == "StartStepForNewObject")
                    return true;
                if (md.Name == "State")
                    return true;
                if (md.Name == "EMailTemplateByEnterStep")
                    return true;
                if (md.Name == "EMailTemplateByEnterStepFromRefuse")
                    return true;
                if (md.Name == "EMailTemplateByRefuse")
                    return true;
                if (md.Name == "EMailTemplateByDelegate")
                    return true;
                if (md.Name == "EMailTemplateByEscalate")
                    return true;
                if (md.Name == "EMailTemplateByFinish")
                    return true;
                if (md.Name == "EMailTemplateByPause")
                    return true;
                if (md.Name == "EMailTemplateByResume")
                    return true;
                if (md.Name == "EMailTemplateByWithdraw")
                    return true;
                if (md.Name == "EMailTemplateByChangeOwner")
                    return true;
                if (md.Name == "EMailTemplateByReminder")
                    return true;
                if (md.Name == "EMailTemplateByReminderAlert")
                    return true;
                if (md.Name == "Selector")
                    return true;
                if (md.Name == "Category")
                    return true;
                // PreviewPropertyGroup is the only name here compared case-insensitively. The same
                // comparison is used in the other two drop-down methods.
                if (string.Equals(md.Name, "PreviewPropertyGroup", StringComparison.OrdinalIgnoreCase))
                    return true;
            }
			return base.HasMemberCollection(md);
		}

		/// <summary>
		/// Attributes the description of the member, whether it is the element of the drop-down list in the exclusive selection.
		/// </summary>
		/// <param name="md">MemberDescriptor, the member.</param>
		/// <returns>Boolean, true if the member is the exclusive element of the drop-down list.</returns>
		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
            // For button info, only VisibilityAsString is exclusive. Any other member of that
            // owner is decided by the base.
            if (md.Owner.BaseObject is WorkflowButtonInfo)
            {
                if (md.Name == "VisibilityAsString")
                {
                    return true;
                }

                return base.IsMemberCollectionExclusive(md);
            }

			// Template members returning false here are StepTemplate, VisualizationContentArea,
			// the two base-class members, Group, Category and Selector. The profile, step-name,
			// State, e-mail template and PreviewPropertyGroup members return true.
			if (md.Name == "StepTemplate")
				return false;
			if (md.Name == "VisualizationContentArea")
				return false;
			if (md.Name == "StartBaseClass")
				return false;
			if (md.Name == "SourceBaseClass")
				return false;
			if (md.Name == "Group")
				return false;
			if (md.Name == "ExecutingProfile")
				return true;
			if (md.Name == "FirstStepName")
				return true;
			if (md.Name == "InitStepName")
				return true;
			if (md.Name == "StartStepForExistingObject")
				return true;
			if (md.Name == "StartStepForNewObject")
				return true;
			if (md.Name == "State")
				return true;
			if (md.Name == "EMailTemplateByEnterStep")
				return true;
			if (md.Name == "EMailTemplateByEnterStepFromRefuse")
				return true;
			if (md.Name == "EMailTemplateByRefuse")
				return true;
			if (md.Name == "EMailTemplateByDelegate")
				return true;
			if (md.Name == "EMailTemplateByEscalate")
				return true;
			if (md.Name == "EMailTemplateByFinish")
				return true;
			if (md.Name == "EMailTemplateByPause")
				return true;
			if (md.Name == "EMailTemplateByResume")
				return true;
			if (md.Name == "EMailTemplateByWithdraw")
				return true;
			if (md.Name == "EMailTemplateByChangeOwner")
				return true;
			if (md.Name == "EMailTemplateByReminder")
				return true;
			if (md.Name == "EMailTemplateByReminderAlert")
				return true;
			if (md.Name == "Category")
				return false;
			if (md.Name == "Selector")
				return false;
            if (String.Equals(md.Name, "PreviewPropertyGroup", StringComparison.OrdinalIgnoreCase))
                return true;

			return base.IsMemberCollectionExclusive(md);
		}

		/// <summary>
		/// Returns with the collection of the member values editable in drop-down list.
		/// </summary>
		/// <param name="md">MemberDescriptor, the member.</param>
		/// <returns>StandardValuesCollection, the collection of the editable member values.</returns>
		public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
            // The button visibility list is the names of two enum values, Control and Security, in
            // that order.
            if (md.Owner.BaseObject is WorkflowButtonInfo)
            {
                if (md.Name == "VisibilityAsString")
                {
                    AlfaStrArray items = new AlfaStrArray();
                    items.Add(WorkflowButtonInfo.Visibilities.Control.ToString());
                    items.Add(WorkflowButtonInfo.Visibilities.Security.ToString());

                    return new StandardValuesCollection(items);
                }

                return base.GetMemberCollection(md);
            }

            // Only Step and Optional visualization items are offered. Hidden items are skipped
            // unless in design mode. The result is sorted with a blank first entry.
            if (md.Name == "StepTemplate")
			{
				AlfaStrArray ret = new AlfaStrArray();
				for (int i = 0; i < vm.VisualizationItems.Count; i++)
				{
					VisualizationItem ce = vm.VisualizationItems[i];
                    if (!IsDesign && ce.Visibility == Visibility.Hidden)
                        continue;

					if (ce.SubType == VisualizationItem.SubTypes.Step || ce.SubType == VisualizationItem.SubTypes.Optional)
						ret.Add(ce.Name);
				}
				ret.Sort();
				ret.Insert(0, "");
				return new StandardValuesCollection(ret);
			}
            // The list holds every object view name, sorted, with a blank first entry.
            if (md.Name.Equals("VisualizationContentArea"))
            {
                AlfaStrArray ret = new AlfaStrArray();
                foreach(var v in ms.ViewManager.ObjectViews)
                    ret.Add(v.Name);
                ret.Sort();
                ret.Insert(0, "");
                return new StandardValuesCollection(ret);
            }
            if (md.Name == "Group")
			{
				// Template groups are listed with a blank entry inserted first and are not sorted
				// here.
				AlfaStrArray ret = templates.GetWorkflowTemplateGroups();
				ret.Insert(0, "");
				return new StandardValuesCollection(ret);
			}

			// SourceBaseClass offers every class name. StartBaseClass offers only classes whose
			// base class has both ID and Name among its global properties.
			if (md.Name == "StartBaseClass" || md.Name == "SourceBaseClass")
			{
				AlfaStrArray ret = new AlfaStrArray();
				if (md.Name == "SourceBaseClass")
					ret = ms.GetAllClassNames(true, true);
				else
				{
                    // allow only classes which have the properties ID and Name
                    AlfaStrArray tmp = ms.GetAllClassNames(true, true);
					for (int i = 0; i < tmp.Count; i++)
					{
                        string cls = tmp[i];
                        // ParseClassName's first item is the class name used for the lookup below.
                        // Names whose class is not found are dropped.
                        string baseClsName = AlfaClass.ParseClassName(cls).Item1;

                        AlfaClass bc = ms.FindClassByName(baseClsName);
						bool bName = false; 
						bool bID = false;
						if (bc != null)
						{
                            AlfaStrArray props = bc.GetGlobalPropertiesNames();
							// This is set before the Contains calls, so "id" or "NAME" also count
							// as ID and Name.
							props.CaseInsensitive = true;
                            bID = props.Contains("ID");
                            bName = props.Contains("Name");
							if (bID && bName)
							    ret.Add(tmp[i]);
						}
					}
				}
				ret.Sort();
				ret.Insert(0, "");
				return new StandardValuesCollection(ret);
			}

			// Profile names are read from the database on every call. The list has no blank entry
			// and keeps the dataset's order.
			if (md.Name == "ExecutingProfile")
			{
				AlfaSql s = new AlfaSql("ALFA_USERPROFILE", "NAME");
				AlfaDataSet ds = ms.GetDataSet(s);

				return new StandardValuesCollection(ds.GetColumnStrArray("NAME", false));
			}

			// All four step members share one list: the template's own step template names, with a
			// blank at index 0.
			if (md.Name == "FirstStepName" || md.Name == "InitStepName" || md.Name == "StartStepForExistingObject" || md.Name == "StartStepForNewObject")
			{
				AlfaStrArray ret = ((AlfaWorkflowTemplate)baseObject).StepTemplates.GetNames();
				ret.AddAt("", 0);
				return new StandardValuesCollection(ret);
			}

			if (md.Name == "Selector")
			{
				AlfaStrArray ret = new AlfaStrArray();
				// Selectors are all listed in design mode. Otherwise only those whose Visibility
				// is Visible are listed, which is stricter than the Hidden-only skip used for
				// StepTemplate.
				for (int i = 0; i < ms.ViewManager.Selectors.Count; i++)
                    if (IsDesign || ms.ViewManager.Selectors[i].Visibility == Visibility.Visible)
					    ret.Add(ms.ViewManager.Selectors[i].Name);
				ret.Sort();
				ret.Insert(0, "");
				return new StandardValuesCollection(ret);
			}

			// The blank entry comes first, then the text templates whose Group is "WF", in
			// collection order without sorting.
			if (md.Name == "EMailTemplateByEnterStep" || md.Name == "EMailTemplateByEnterStepFromRefuse" || md.Name == "EMailTemplateByRefuse" || md.Name == "EMailTemplateByDelegate" || md.Name == "EMailTemplateByEscalate" || md.Name == "EMailTemplateByFinish" || md.Name == "EMailTemplateByPause" || md.Name == "EMailTemplateByResume" || md.Name == "EMailTemplateByChangeOwner" || md.Name == "EMailTemplateByReminder" || md.Name == "EMailTemplateByWithdraw" || md.Name == "EMailTemplateByReminderAlert")
			{
				AlfaStrArray ret = new AlfaStrArray();
				ret.Add("");
				for (int i = 0; i < vm.TextTemplates.Count; i++)
				{
					AlfaTextTemplate et = vm.TextTemplates[i];
					if (et.Group == "WF")
						ret.Add(et.Name);
				}
				return new StandardValuesCollection(ret);
			}
            if (md.Name == "Category")
            {
                // The categories loaded in the constructor are returned without reloading.
                return new StandardValuesCollection(cats);
            }
            if (string.Equals(md.Name, "PreviewPropertyGroup", StringComparison.OrdinalIgnoreCase))
            {
                AlfaStrArray propgrpNames = new AlfaStrArray();
                // In design mode all property group names are offered. Otherwise only groups with
                // Visible visibility are offered.
                if (IsDesign)
                {
                    propgrpNames = ms.ClassModelManager.PropGroupNames;
                }
                else
                {
                    ms.ClassModelManager.PropertyGroups.ForEach(item =>
                    {
                        if (item.Visibility != Visibility.Visible)
                            return;
                        propgrpNames.Add(item.Name);
                    }
                    );
                }
                // Here the blank entry is appended last rather than inserted first.
                propgrpNames.Add("");
                return new StandardValuesCollection(propgrpNames);
            }

            return base.GetMemberCollection(md);
		}

		/// <summary>
		/// Fill the actual parameter when determining the element of the drop-down list.
		/// </summary>
		/// <param name="pd">ObjPropDescriptor, the member.</param>
		/// <param name="attrArray">IList, a list of items in the drop-down list.</param>
		/// <returns>IList, a list of items in the drop-down list filled with the actual parameter.</returns>
		public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
		{
			// The caller's attrArray is filled with the values currently selected. The returned
			// list holds every available choice.
			AlfaWorkflowTemplate ce = (AlfaWorkflowTemplate)base.BaseObject;

			if (pd.Name == "Profiles")
			{
				// The template's current profiles are appended to the caller's list. The choices
				// are all profile names read from the database.
				attrArray.AddRange(ce.Profiles);
				AlfaSql s = new AlfaSql("ALFA_USERPROFILE", "NAME");

				return ms.GetDataSet(s).GetColumnStrArray("NAME", false);
			}
			else
				if (pd.Name == "UserGroups")
			{
				// The same pattern is used with the UserGroup table's Name column.
				attrArray.AddRange(ce.UserGroups);
                AlfaSql s = new AlfaSql("UserGroup", "Name");

                return ms.GetDataSet(s).GetColumnStrArray("Name", false);
			}
			else
				if (pd.Name == "StepTemplates")
			{
				// The template's own step template array is returned, and attrArray is left
				// unchanged.
				return ce.StepTemplates;
			}

			// Members not handled above get an empty list.
			return new AlfaStrArray();
		}

		/// <summary>
		/// Set values in the list.
		/// </summary>
		/// <param name="pd">ObjPropDescriptor, the member.</param>
		/// <param name="resArray">IList, the source list.</param>
		/// <returns>Object, the target list.</returns>
		public override Object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
		{
			AlfaWorkflowTemplate o = (AlfaWorkflowTemplate)base.BaseObject;

			// Profiles and UserGroups come back as a new AlfaStrArray copied from the editor's
			// result list.
			if (pd.Name == "Profiles")
			{
				AlfaStrArray ret = new AlfaStrArray();
				ret.AddRange(resArray);
				return ret;
			}
			else
				if (pd.Name == "UserGroups")
			{
				AlfaStrArray ret = new AlfaStrArray();
				ret.AddRange(resArray);
				return ret;
			}
			else
				if (pd.Name == "StepTemplates")
			{
				// The edited step templates are copied into a new typed array, which the base then
				// assigns.
				AlfaWorkflowStepTemplateArray ret = new AlfaWorkflowStepTemplateArray();
				ret.AddRange(resArray);
				return ret;
			}

			// Null is returned for any other member.
			return null;
		}

		/// <summary>
		/// Fill the object.
		/// </summary>
		/// <param name="pd">ObjPropDescriptor, the member.</param>
		/// <param name="iniObject">Object, the loading object.</param>
		/// <returns>Object, the filled object.</returns>
		public override Object GetObjectForEditor(AlfaObjPropDescriptor pd, Object iniObject)
		{
			AlfaWorkflowTemplate wft = (AlfaWorkflowTemplate)base.BaseObject;
			// The SQL text is prepared for the query builder together with the attribute name
			// parsed from StartBaseClass. The className value filled in by the parse is not used.
			if (pd.Name == "BaseObjectsSql")
			{
                string sql = (string)iniObject;
				string className = "";
                string attrName = AlfaClass.ParseClassName(wft.StartBaseClass, ref className);
                string dispName = Tr.Translate("Start Base Class");
                // The default display name is replaced by the master property's display name when
                // one exists.
                AlfaObjPropDescriptor md = pd.GetMasterProperty();
                if (md != null)
                {
                    dispName = md.DisplayName;
                }
                return AlfaSql.GetSqlForBuilder(sql, attrName, dispName);
			}
			else
				if (pd.Name == "SourceObjectsSql")
				{
                    string sql = (string)iniObject;
                    string className = "";
                    string attrName = AlfaClass.ParseClassName(wft.SourceBaseClass, ref className);
                    string dispName = Tr.Translate("Source Base Class");
                    AlfaObjPropDescriptor md = pd.GetMasterProperty();
                    if (md != null)
                    {
                        dispName = md.DisplayName;
                    }
                    return AlfaSql.GetSqlForBuilder(sql, attrName, dispName);
				}
            else
                if (pd.Name == "DynamicCodeSource")
            {
                // The code-source editor is given the template itself rather than the stored
                // value.
                return wft;
            }

            // Other members are edited starting from their current value, unchanged.
            return iniObject;
		}

        /// <summary>
        /// Tell wheter the value is owned or not
        /// </summary>
        /// <param name="md">AlfaMemberDescriptor, the member.</param>
        /// <returns>System.Boolean</returns>
        public override bool OwnsValue(AlfaMemberDescriptor md)
        {
            // DynamicCodeSource is reported as owned. This pairs with GetObjectForEditor, which
            // hands the template itself to that member's editor.
            if (md.Name == "DynamicCodeSource")
            {
                return true;
            }

            return base.OwnsValue(md);
        }

    }
}
