/*
 * Drives the property-grid editing of one workflow step template: it decides which members are
 * editable, checks and reshapes edited values, and supplies drop-down and collection-editor
 * contents. The constructor enables members according to whether the owning workflow template is a
 * plan, then narrows them by step type. A later change of Type runs the same narrowing and
 * refreshes the grid. GetMemberCollection builds value lists from the view manager, report
 * manager, text templates and class model, and HasMemberCollection and IsMemberCollectionExclusive
 * say per member name whether such a list applies. GetObjectsForCollectionEditor and
 * SetObjectsFromCollectionEditor form a pair that feeds an item editor and converts its picks back
 * into the typed arrays the step stores.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;

namespace ZendeLin
{
    public class AlfaWorkflowStepDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// Workflow template that owns the edited step, kept from the constructor. It supplies the
        /// assembly name and class, the sibling steps for the name-uniqueness check, and the
        /// step-name lists.
        /// </summary>
        private AlfaWorkflowTemplate template;

        /// <summary>
        /// The owning workflow template is also handed to the base as its last argument. The IsPlan
        /// flag of that template is the single switch for what the grid lets the user edit.
        /// </summary>
        public AlfaWorkflowStepDescriptor(IAlfaPropertyGrid aGrid, AlfaWorkflowStepTemplate anObj) 
            : base(aGrid, anObj, "Workflow Definition", "ZendeLin.AlfaWorkflowStepDesignTemplate,ZendeLin", true, anObj.WorkflowTemplate)
        {
            this.template = anObj.WorkflowTemplate;
            // Both calls pass an empty name and use IsPlan as the enabled flag. They must run
            // before EnableByType, so that the per-type flags set afterwards are the ones that
            // remain.
            SetMemberEnabled("", anObj.WorkflowTemplate.IsPlan, true);
            SetMethodEnabled("", anObj.WorkflowTemplate.IsPlan);

            // Per-type narrowing happens only for plans. Otherwise the states set just above are
            // left as they are.
            if(anObj.WorkflowTemplate.IsPlan)
                EnableByType(anObj.Type);
            AlfaObjDescriptorHelpers.EnableQueryMembers(this, true, anObj.WorkflowTemplate.IsPlan, anObj.BaseObjectQuery, "BaseObjectQuery", "BaseObjectAlfaSql_Design", "BaseObjectNativeSql_Design");
            // Refreshes once, after every enable flag has been set, so the grid reflects the final
            // state.
            grid.Refresh();
        }
        
        /// <summary>
        /// Both assembly overrides read from the owning workflow template, not from the step
        /// itself.
        /// </summary>
        protected override string GetAssemblyName()
        {
            return template.AssemblyName;
        }
        protected override string GetAssemblyClass()
        {
            return template.AssemblyClass;
        }
        /// <summary>
        /// Walks every member and sets IsEnabled for the names listed below; members with other
        /// names keep their current state. gateway is true only for Dynamic steps and create only
        /// for Wizard steps. For example, a Wizard step disables AutoConfirm, TargetContentArea,
        /// TargetGDV, CustomEditor and TypeQuery, and enables ConfirmEditor, Duration, View and
        /// ViewScheme. A Dynamic step disables everything from AutoConfirm to View, plus
        /// ViewScheme.
        /// </summary>
        protected void EnableByType(AlfaWorkflowStepTemplate.Types aType)
        {
            bool gateway = (aType == AlfaWorkflowStepTemplate.Types.Dynamic);
            bool create = (aType == AlfaWorkflowStepTemplate.Types.Wizard);
            for(int i = 0; i < Members.Count; i++)
            {
                // Each entry of Members is cast to AlfaMemberDescriptor, so any other entry type
                // throws InvalidCastException here.
                AlfaMemberDescriptor myMember = (AlfaMemberDescriptor)Members[i];
                switch (myMember.Name)
                {
                    case "AutoConfirm":
                        myMember.IsEnabled = (!gateway) && (!create);
                        break;
                    case "ConfirmEditor":
                        myMember.IsEnabled = (!gateway);
                        break;
                    case "ConfirmationType":
                        myMember.IsEnabled = (!gateway);
                        break;
                    case "AllowAutomaticClosure":
                        myMember.IsEnabled = (!gateway);
                        break;
                    case "Duration":
                        myMember.IsEnabled = (!gateway);
                        break;
                    case "ReminderFrequence":
                        myMember.IsEnabled = (!gateway);
                        break;
                    case "ReminderStart":
                        myMember.IsEnabled = (!gateway);
                        break;
                    case "RefuseStepName":
                    case "ExpireStepName":
                        myMember.IsEnabled = (!gateway);
                        break;
                    case "View":
                        myMember.IsEnabled = (!gateway);
                        break;
                    case "TargetContentArea":
                        // Only ContentArea steps enable TargetContentArea.
                        myMember.IsEnabled = (aType == AlfaWorkflowStepTemplate.Types.ContentArea);
                        break;
                    case "TargetGDV":
                        // TargetGDV is enabled for Editor and VisualizationContentArea steps,
                        // while CustomEditor is enabled for Editor steps only.
                        myMember.IsEnabled = (aType == AlfaWorkflowStepTemplate.Types.Editor || aType == AlfaWorkflowStepTemplate.Types.VisualizationContentArea);
                        break;
                    case "CustomEditor":
                        myMember.IsEnabled = (aType == AlfaWorkflowStepTemplate.Types.Editor);
                        break;
                    case "ViewScheme":
                        // System steps keep ViewScheme disabled but are the only type that enables
                        // TypeQuery.
                        myMember.IsEnabled = (!gateway) && (aType != AlfaWorkflowStepTemplate.Types.System);
                        break;
                    case "TypeQuery":
                        myMember.IsEnabled = (aType == AlfaWorkflowStepTemplate.Types.System);
                        break;
                }
            }
        }

        /// <summary>
        /// Checks or reshapes the incoming value for a few member names, then always passes md and
        /// the possibly replaced value to the base implementation. Any exception thrown here aborts
        /// the change before the base call.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            AlfaWorkflowStepTemplate myObj = (AlfaWorkflowStepTemplate)baseObject;
            string memberName = md.Name;
            switch (memberName)
            {
                case "Name":
                    string newName = (string)aVal;

                    // A match that is the edited step itself is allowed, so re-entering the
                    // current name passes. Any other step holding the name rejects the edit with
                    // an ArgumentException carrying the name.
                    AlfaWorkflowStepTemplate theStep = template.StepTemplates.FindByName(newName);
                    if ((theStep != null) && (theStep != baseObject))
                    {
                        throw new ArgumentException(Tr.Translate("A workflow step with the same name already exists. Please define a unique name for the selected workflow step."), newName);
                    }
                    // Runs only after the uniqueness test, with the arguments false and 128.
                    MMDesignUtils.CheckName(newName, false, 128);
                    break;
                // View and CustomEditor are cleared on the object before the base applies the new
                // type, because the View list below depends on Type. A leftover value could name
                // an entry of the wrong kind. This re-enabling runs whatever the value of IsPlan.
                case "Type":
                    AlfaWorkflowStepTemplate.Types newType = (AlfaWorkflowStepTemplate.Types)aVal;
                    myObj.View= "";
                    myObj.CustomEditor = "";
                    EnableByType(newType);
                    grid.Refresh();
                    break;
                case "PreviewPropertyGroup":
                    // A value that is null or not a string skips all checks and reaches the base
                    // unchanged.
                    string value = aVal as string;
                    if(value == null)
                        break;
                    // Splits on commas, and each part must equal a property group name exactly,
                    // otherwise an AlfaException names that part. For example, "A,B,A" with groups
                    // A and B passes the check, and after RemoveDuplications the base receives the
                    // array A,B instead of the original string.
                    AlfaStrArray parts = new AlfaStrArray(value, ",");
                    AlfaPropertyGroupArray propGroups = ms.ClassModelManager.PropertyGroups;
                    for (int i = 0; i < parts.Count; i++)
                    {
                        if (propGroups.Find(p => p.Name == parts[i]) == null)
                        {
                            throw new AlfaException(string.Format(Tr.Translate(AlfaError.MM_INVALID_PROPERTY_GROUP), parts[i]));
                        }
                    }
                    parts.RemoveDuplications();
                    aVal = parts;
                    break;
            }
            return base.ChangeMember(md, aVal);
        }

        /// <summary>
        /// Returns true for member names that get a value list. When the owner object is a
        /// WorkflowButtonInfo, only VisibilityAsString takes the first branch and the step-specific
        /// names are skipped. CustomEditor, ConfirmEditor and PreviewPropertyGroup are checked
        /// after the branch, so they return true for either owner. PreviewPropertyGroup alone is
        /// matched case-insensitively.
        /// </summary>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Owner.BaseObject is WorkflowButtonInfo)
            {
                if (md.Name == "VisibilityAsString")
                    return true;
            }
            else
            {
                if ((md.Name == "View") || (md.Name == "TargetContentArea") || (md.Name == "TargetGDV") ||
                (md.Name == "RefuseStepName") || (md.Name == "ExpireStepName") || (md.Name == "EMailTemplateByEnterStep") || (md.Name == "EMailTemplateByEnterStepFromRefuse") ||
                (md.Name == "EMailTemplateByReminder") || (md.Name == "EMailTemplateByReminderAlert") ||
                (md.Name == "VisualizationContentArea"))
                    return true;
            }
            if ((md.Name == "CustomEditor") || (md.Name == "ConfirmEditor"))
                return true;
            if(string.Equals(md.Name, "PreviewPropertyGroup", StringComparison.OrdinalIgnoreCase))
                return true;
            return base.HasMemberCollection(md);
        }

        /// <summary>
        /// Step-name and e-mail template members, and button VisibilityAsString, answer true. View,
        /// the target members and the editor members answer false, even though HasMemberCollection
        /// gives them a list. Names not listed defer to the base.
        /// </summary>
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (md.Owner.BaseObject is WorkflowButtonInfo)
            {
                if (md.Name == "VisibilityAsString")
                    return true;
            }
            else
            {
                if ((md.Name == "RefuseStepName") || (md.Name == "ExpireStepName") || (md.Name == "EMailTemplateByEnterStep") || (md.Name == "EMailTemplateByEnterStepFromRefuse") ||
                (md.Name == "EMailTemplateByReminder") || (md.Name == "EMailTemplateByReminderAlert"))
                    return true;
            }

            if ((md.Name == "View") || (md.Name == "TargetContentArea") || (md.Name == "TargetGDV") || (md.Name == "CustomEditor") || (md.Name == "ConfirmEditor")
               || (md.Name == "VisualizationContentArea"))
                return false;
            if(string.Equals(md.Name, "PreviewPropertyGroup", StringComparison.OrdinalIgnoreCase))
                return true;
            return base.IsMemberCollectionExclusive(md);
        }

        public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            // For button owners, VisibilityAsString gets exactly three entries built from the enum
            // member names. Every other button member goes to the base, so none of the step lists
            // below are offered for buttons.
            if (md.Owner.BaseObject is WorkflowButtonInfo)
            {
                if (md.Name == "VisibilityAsString")
                {
                    AlfaStrArray visibilities = new AlfaStrArray();
                    visibilities.Add(WorkflowButtonInfo.Visibilities.StepMasterRecordWrite.ToString());
                    visibilities.Add(WorkflowButtonInfo.Visibilities.StepRecordWrite.ToString());
                    visibilities.Add(WorkflowButtonInfo.Visibilities.Visible.ToString());
                    return new StandardValuesCollection(visibilities);
                }
                else
                    return base.GetMemberCollection(md);
            }
            AlfaViewManager myView = ms.ViewManager;
            AlfaWorkflowStepTemplate myObj = (AlfaWorkflowStepTemplate)baseObject;

            // The View list depends on the step's current Type. Types without a case here, such as
            // Dynamic, leave the block and continue through the later name checks, ending at the
            // base call.
            if (md.Name == "View")
            {
                switch (myObj.Type)
                {
                    // Editor steps list edit views that are not context dependent. This list and
                    // the System and Wizard lists keep source order and have no blank entry.
                    case AlfaWorkflowStepTemplate.Types.Editor:
                        AlfaStrArray editorsTypes = new AlfaStrArray(myView.EditViews.Count);
                        for (int i = 0; i < myView.EditViews.Count; i++)
                        {
                            AlfaViewDef v = myView.EditViews[i];
                            if (!v.ContextDependent)
                                editorsTypes.Add( v.Name);
                        }
                        return new StandardValuesCollection(editorsTypes);
                    // System steps list wizard names, and Wizard steps list object view names.
                    case AlfaWorkflowStepTemplate.Types.System:
                        AlfaStrArray wizards = new AlfaStrArray(myView.Wizards.Count);
                        for (int i = 0; i < myView.Wizards.Count; i++)
                        {
                            wizards.Add(myView.Wizards[i].Name);
                        }
                        return new StandardValuesCollection(wizards);
                    case AlfaWorkflowStepTemplate.Types.Wizard:
                        AlfaStrArray names = new AlfaStrArray();
                        for (int i = 0; i < myView.ObjectViews.Count; i++)
                        {
                            names.Add(myView.ObjectViews[i].Name);
                        }
                        return new StandardValuesCollection(names);
                    // Context-dependent views are always left out, and outside design mode only
                    // Visible ones are kept. The blank entry is inserted after sorting so it stays
                    // first.
                    case AlfaWorkflowStepTemplate.Types.GraphicView:
                        AlfaStrArray viewsNames = new AlfaStrArray();
                        for (int i = 0; i < myView.Views.Count; i++)
                        {
                            AlfaViewDef ViewsDef = myView.Views[i];
                            if (!ViewsDef.ContextDependent)
                            {
                                if (IsDesign || (ViewsDef.Visibility == Visibility.Visible))
                                {
                                    viewsNames.Add(myView.Views[i].Name);
                                }
                            }
                        }
                        viewsNames.Sort();
                        viewsNames.Insert(0, "");
                        return new StandardValuesCollection(viewsNames);
                    // Reports follow the same rule: every report in design mode, only Visible ones
                    // otherwise, sorted with a leading blank.
                    case AlfaWorkflowStepTemplate.Types.Report:
                    {
                        AlfaStrArray repsNames = new AlfaStrArray();
                        AlfaReportArray reps = ms.ReportManager.Reports;
                        for (int i = 0; i < reps.Count; i++)
                        {
                            AlfaReport rep = reps[i];
                            if (IsDesign || (rep.Visibility == Visibility.Visible))
                            {
                                repsNames.Add(rep.Name);
                            }
                        }
                        repsNames.Sort();
                        repsNames.Insert(0, "");
                        return new StandardValuesCollection(repsNames);
                    }
                    // ContentArea steps list guided data views, while VisualizationContentArea
                    // steps list object views. Neither list is sorted or given a blank entry.
                    case AlfaWorkflowStepTemplate.Types.ContentArea:
                        AlfaStrArray contentAreasNames = new AlfaStrArray(myView.GuidedDataViews.Count);
                        for (int i = 0; i < myView.GuidedDataViews.Count; i++)
                        {
                            contentAreasNames.Add(myView.GuidedDataViews[i].Name);
                        }
                        return new StandardValuesCollection(contentAreasNames);
                    case AlfaWorkflowStepTemplate.Types.VisualizationContentArea:
                        AlfaStrArray objForPreview = new AlfaStrArray(myView.ObjectViews.Count);
                        for (int i = 0; i < myView.ObjectViews.Count; i++)
                        {
                            objForPreview.Add(myView.ObjectViews[i].Name);
                        }
                        return new StandardValuesCollection(objForPreview);
                }
            }
            // Offers every step name of the owning template, including the edited step's own name.
            if ((md.Name == "RefuseStepName") || (md.Name == "ExpireStepName"))
            {
                return new StandardValuesCollection(template.StepTemplates.GetNames());
            }
            // Starts with a blank entry, then adds the text templates whose Group is exactly "WF",
            // in manager order.
            if ((md.Name == "EMailTemplateByEnterStep") || (md.Name == "EMailTemplateByEnterStepFromRefuse") || (md.Name == "EMailTemplateByReminder") || (md.Name == "EMailTemplateByReminderAlert"))
            {
                AlfaStrArray templateNames = new AlfaStrArray();
                templateNames.Add("");
                for (int i = 0; i < myView.TextTemplates.Count; i++)
                {
                    AlfaTextTemplate tmp = myView.TextTemplates[i];
                    if (tmp.Group == "WF")
                        templateNames.Add(tmp.Name);
                }
                return new StandardValuesCollection(templateNames);
            }

            // Offered only when an Editor step has a View set and that edit view exists with a
            // non-empty ClassName. The list holds custom editors with the same ClassName, with a
            // blank entry at index 0. For example, View "X" with ClassName "Order" lists only
            // custom editors whose ClassName is "Order". If any condition fails, the request falls
            // through to the base.
            if ((md.Name == "CustomEditor") && (myObj.View != "") && (myObj.Type == AlfaWorkflowStepTemplate.Types.Editor))
            {
                AlfaViewDef viewDef = ms.ViewManager.EditViews.FindByName(myObj.View);
                if ((viewDef != null) && (viewDef.ClassName != ""))
                {
                    AlfaStrArray customEditors = new AlfaStrArray();
                    for (int i = 0; i < ms.ViewManager.CustomEditors.Count; i++)
                        if (ms.ViewManager.CustomEditors[i].ClassName == viewDef.ClassName)
                            customEditors.Add(ms.ViewManager.CustomEditors[i].Name);
                    customEditors.AddAt("", 0);
                    return new StandardValuesCollection(customEditors);
                }
            }
            // Lists edit views whose ClassName is exactly "WorkflowEventTable", with a blank entry
            // at index 0.
            if ((md.Name == "ConfirmEditor")) 
            {
                AlfaStrArray confirmEditors = new AlfaStrArray();
                for (int i = 0; i < ms.ViewManager.EditViews.Count; i++)
                    if (ms.ViewManager.EditViews[i].ClassName == "WorkflowEventTable")
                        confirmEditors.Add(ms.ViewManager.EditViews[i].Name);
                confirmEditors.AddAt("", 0);
                return new StandardValuesCollection(confirmEditors);
            }
            // In design mode every name from PropGroupNames is offered; otherwise only property
            // groups marked Visible. Unlike the other lists, the blank entry goes at the end.
            if (string.Equals(md.Name, "PreviewPropertyGroup", StringComparison.OrdinalIgnoreCase))
            {
                AlfaStrArray propgrpNames = new AlfaStrArray();
                if (IsDesign)
                    propgrpNames = ms.ClassModelManager.PropGroupNames;
                else
                {
                    ms.ClassModelManager.PropertyGroups.ForEach(item =>
                    {
                        if (item.Visibility != Visibility.Visible)
                            return;
                        propgrpNames.Add(item.Name);
                    });
                }
                propgrpNames.Add("");
                return new StandardValuesCollection(propgrpNames);
            }
            // TargetContentArea and VisualizationContentArea both list all object views, sorted
            // with a leading blank. TargetGDV lists guided data views the same way.
            if(md.Name.Equals("TargetContentArea"))
            {
                AlfaStrArray objects = new AlfaStrArray();
                foreach (AlfaObjectViewDef ov in ms.ViewManager.ObjectViews)
                {
                    objects.Add(ov.Name);
                }
                objects.Sort();
                objects.Insert(0,"");
                return new StandardValuesCollection(objects);
            }
            if (md.Name.Equals("TargetGDV"))
            {
                AlfaStrArray gdvs = new AlfaStrArray();
                foreach (GuidedDataViewDef gdv in ms.ViewManager.GuidedDataViews)
                {
                    gdvs.Add(gdv.Name);
                }
                gdvs.Sort();
                gdvs.Insert(0, "");
                return new StandardValuesCollection(gdvs);
            }
            if (md.Name.Equals("VisualizationContentArea"))
            {
                AlfaStrArray objects = new AlfaStrArray();
                foreach (AlfaObjectViewDef ov in ms.ViewManager.ObjectViews)
                {
                    objects.Add(ov.Name);
                }
                objects.Sort();
                objects.Insert(0, "");
                return new StandardValuesCollection(objects);
            }

            return base.GetMemberCollection(md);
        }

        /// <summary>
        /// For the three string collections, appends the step's current values to the caller's
        /// attrArray and returns all candidates. The action and condition collections return the
        /// step's own arrays and leave attrArray untouched. Unknown names get an empty array.
        /// </summary>
        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
        {
            AlfaWorkflowStepTemplate myObj = (AlfaWorkflowStepTemplate)BaseObject;
            if (pd.Name == "RoleTypes")
            {
                attrArray.AddRange(myObj.RoleTypes);
                // Candidates are the Name column of the data set read through an AlfaSql built
                // from "RoleType" and "Name". UserGroups does the same with "UserGroup".
                AlfaSql objQuery = new AlfaSql("RoleType", "Name");
                AlfaDataSet data = ms.GetDataSet(objQuery);
                return data.GetColumnStrArray("Name", false);
            }
            if (pd.Name == "UserGroups")
            {
                attrArray.AddRange(myObj.UserGroups);
                AlfaSql objQuery = new AlfaSql("UserGroup", "Name");
                AlfaDataSet data = ms.GetDataSet(objQuery);
                return data.GetColumnStrArray("Name", false);
            }
            if (pd.Name == "NextStepNames")
            {
                attrArray.AddRange(myObj.NextStepNames);
                return template.StepTemplates.GetNames();
            }
            if (pd.Name == "ActionsOnEnter")
            {
                return myObj.ActionsOnEnter;
            }
            if (pd.Name == "ActionsOnExit")
            {
                return myObj.ActionsOnExit;
            }
            if (pd.Name == "ActionsOnRefuse")
            {
                return myObj.ActionsOnRefuse;
            }
            if (pd.Name == "ActionsOnExpire")
            {
                return myObj.ActionsOnExpire;
            }
            if (pd.Name == "PreConditions")
            {
                return myObj.PreConditions;
            }
            if (pd.Name == "PostConditions")
            {
                return myObj.PostConditions;
            }
            return new AlfaStrArray();
        }

        /// <summary>
        /// Converts the editor's result list into the value stored for the member. String
        /// collections become a new AlfaStrArray in the same order, actions become an
        /// AlfaWorkflowStepActionArray, and checks become an AlfaWorkflowCheckArray. Unknown names
        /// return null.
        /// </summary>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
        {
            AlfaWorkflowStepTemplate myObj = (AlfaWorkflowStepTemplate)BaseObject;
            if (pd.Name == "RoleTypes")
            {
                AlfaStrArray result = new AlfaStrArray();
                result.AddRange(resArray);
                return result;
            }
            if (pd.Name == "UserGroups")
            {
                AlfaStrArray result = new AlfaStrArray();
                result.AddRange(resArray);
                return result;
            }
            if (pd.Name == "NextStepNames")
            {
                AlfaStrArray result = new AlfaStrArray();
                result.AddRange(resArray);
                return result;
            }
            // Stores the pages that were not picked. The step's edit view must exist and its first
            // control must be a Tab with at least two pages, otherwise an empty AlfaStrArray is
            // returned instead of a string. For example, tab pages tagged P1, P2 and P3 with P2
            // picked yield the comma string of P1 and P3.
            if (pd.Name == "EditorPages")
            {
                AlfaViewDef viewDef = ms.ViewManager.EditViews.FindByName(myObj.View);
                if ((viewDef == null) || (viewDef.Controls.Count == 0))
                    return new AlfaStrArray();
                AlfaControlDef tab = viewDef.Controls[0];
                if ((tab.Type != "Tab") || (tab.Controls.Count <= 1))
                    return new AlfaStrArray();
                AlfaStrArray result = new AlfaStrArray();
                AlfaObjectArray pickedViews = new AlfaObjectArray();
                pickedViews.AddRange(resArray);
                for (int i = 0; i < tab.Controls.Count; i++)
                {
                    AlfaControlDef page = tab.Controls[i];
                    if(pickedViews.ContainsObject(page))
                        continue;
                    result.Add(page.Tag);
                }
                
                // If a custom editor is named, the unpicked pages of its leading Tab are appended
                // too. This second tab needs only to be a Tab, not to have two or more pages.
                if(myObj.CustomEditor != "")
                {
                    viewDef = ms.ViewManager.CustomEditors.FindByName(myObj.CustomEditor);
                    if ((viewDef != null) && (viewDef.Controls.Count > 0) && (viewDef.Controls[0].Type == "Tab"))
                    {
                        tab = viewDef.Controls[0];
                        for (int i = 0; i < tab.Controls.Count; i++)
                        {
                            AlfaControlDef page = tab.Controls[i];
                            if(pickedViews.ContainsObject(page))
                                continue;
                            result.Add(page.Tag);
                        }
                    }
                }
                return result.ToCommaString();
            }
            // Each action and condition collection copies resArray one entry at a time, keeping
            // the editor's order.
            if (pd.Name == "ActionsOnEnter")
            {
                AlfaWorkflowStepActionArray result = new AlfaWorkflowStepActionArray();
                for (int i = 0; i < resArray.Count; i++)
                {
                    result.Add(resArray[i]);
                }
                return result;
            }
            if (pd.Name == "ActionsOnExit")
            {
                AlfaWorkflowStepActionArray result = new AlfaWorkflowStepActionArray();
                for (int i = 0; i < resArray.Count; i++)
                {
                    result.Add(resArray[i]);
                }
                return result;
            }
            if (pd.Name == "ActionsOnRefuse")
            {
                AlfaWorkflowStepActionArray result = new AlfaWorkflowStepActionArray();
                for (int i = 0; i < resArray.Count; i++)
                {
                    result.Add(resArray[i]);
                }
                return result;
            }
            if (pd.Name == "ActionsOnExpire")
            {
                AlfaWorkflowStepActionArray result = new AlfaWorkflowStepActionArray();
                for (int i = 0; i < resArray.Count; i++)
                {
                    result.Add(resArray[i]);
                }
                return result;
            }
            if (pd.Name == "PreConditions")
            {
                AlfaWorkflowCheckArray result = new AlfaWorkflowCheckArray();
                for (int i = 0; i < resArray.Count; i++)
                {
                    result.Add(resArray[i]);
                }
                return result;
            }
            if (pd.Name == "PostConditions")
            {
                AlfaWorkflowCheckArray result = new AlfaWorkflowCheckArray();
                for (int i = 0; i < resArray.Count; i++)
                {
                    result.Add(resArray[i]);
                }
                return result;
            }
            return null;
        }
        /// <summary>
        /// PersonSql always offers the two fixed names Person and UserGroup. BaseObjectQuery and
        /// TypeQuery offer a sorted list from GetAllClassNames, whose second argument is true only
        /// outside design mode. Other properties get null.
        /// </summary>
        public override AlfaStrArray GetObjectsForSelector(AlfaObjPropDescriptor pd)
        {
            if (pd.Name == "PersonSql")
            {
                AlfaStrArray personQuery = new AlfaStrArray();
                personQuery.Add("Person");
                personQuery.Add("UserGroup");
                return personQuery;
            }
            if (pd.Name == "BaseObjectQuery" || pd.Name == "TypeQuery")
            {
                AlfaStrArray objKeyArray = ms.GetAllClassNames(true, !IsDesign);
                objKeyArray.Sort();
                return objKeyArray;
            }
            return null;
        }
    }
}
