/*
 * Fills the read-only role type and class configuration labels of a role type configuration
 * editor, and drives the transition fields. The ManageTransitions list feeds the workflow list:
 * when its selected caption is the translated "No", the workflow control is disabled and emptied.
 * Otherwise it lists active workflow templates. EnterView must run before OnGetPropertyGroups,
 * because it creates the lazy loader that method reads. On a confirmed exit, a workflow template
 * is required unless transitions are "No", and it is cleared when they are.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class ROLETYPCONF_EditorHandler : AlfaExecutable
    {
        #region Fields ----------------------------------------------------------

        /// <summary>
        /// Not referenced by any method shown here.
        /// </summary>
        private const string RoleTypeConfigClassName = "RoleTypeConfig";

        /// <summary>
        /// Created at the end of EnterView and read by OnGetPropertyGroups, so the property group
        /// data set is built only once, on the first request. Before EnterView runs it is null.
        /// </summary>
        private Lazy<AlfaDataSet> _propertyGroupsDataSetLazy;

        #endregion

        #region Constructors ----------------------------------------------------

        public ROLETYPCONF_EditorHandler()
            : base()
        {
        }

        #endregion

        #region Properties ------------------------------------------------------
        #endregion

        #region Methods ---------------------------------------------------------

        /// <summary>
        /// Fills the read-only labels for role type and class configuration.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void EnterView(IAlfaView aView)
        {
            try
            {
                IAlfaControl ctrl = aView.FindControl("RoleType");
                if (ctrl != null)
                {
                    // The label shows the referenced role type's Name. If the reference is empty
                    // or the query returns no row, the control keeps its current data.
                    AlfaReference roleTypeRef = Cntx.GetRefValue(aView.BaseReference, "RoleType");
                    if (!roleTypeRef.IsEmpty)
                    {
                        AlfaSelectSql sql = new AlfaSelectSql("RoleType", roleTypeRef, "Name", "Name");
                        AlfaDataSet ds = Cntx.GetDataSet(sql);
                        if (!AlfaDataSet.IsNullOrEmpty(ds))
                            ctrl.Data = ds.GetString(0, "Name");
                    }
                }

                ctrl = aView.FindControl("ClassConfiguration");
                if (ctrl != null)
                {
                    AlfaReference confRef = Cntx.GetRefValue(aView.BaseReference, "ClassConfiguration");
                    if (!confRef.IsEmpty)
                    {
                        // ShowName gives the caption, ClassName is used to find the model class,
                        // and Stereotype is optional.
                        AlfaSql sql = new AlfaSelectSql("ClassConfiguration", confRef, "ShowName,ClassName,Stereotype", "ShowName");
                        AlfaDataSet ds = Cntx.GetDataSet(sql);
                        if (!AlfaDataSet.IsNullOrEmpty(ds))
                        {
                            string className = ds.GetString(0, "ClassName");
                            // If the class named in the configuration is not in the model, the
                            // label is left unchanged.
                            AlfaClass aClass = Cntx.ModelSource.FindClassByName(className);

                            if (aClass != null)
                            {
                                string cref = ds.GetString(0, "ShowName");
                                cref = Tr.TranslateMM(cref);

                                // The extra false argument to GetString is used only for the
                                // optional Stereotype column, so a missing value can be compared
                                // with the empty string below.
                                string stereotype = ds.GetString(0, "Stereotype", false);
                                if (stereotype != "")
                                {
                                    AlfaStereotype aStereotype = aClass.Stereotypes.Find(stereotype);
                                    if (aStereotype != null)
                                    {
                                        // The stereotype caption is appended in parentheses with
                                        // no space before it. For example, a show name
                                        // "Application" with stereotype caption "Web" yields
                                        // "Application(Web)", both parts translated.
                                        cref = cref + "(" + Tr.TranslateMM(aStereotype.Caption) + ")";
                                    }
                                }

                                ctrl.Data = cref;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while filling the labels is reported on the view instead of being
                // thrown, and the lazy loader below is still set up.
                aView.ErrorState.Set(ex, AppError.Error);
            }

            // The lambda captures aView, so the groups are built for this view's base reference
            // when Value is first read.
            _propertyGroupsDataSetLazy = new Lazy<AlfaDataSet>(() =>
            {
                return new ITPlan.PropertyGroupsDatasetProvider().CreateGroupsDataSet(
                    Cntx,
                    Cntx.ModelSource.ClassModelManager.PropertyGroups,
                    aView.BaseReference);
            });
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetManageTransitions(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // The list holds translated captions, one row each for No, Optional and Mandatory,
                // in that order. The stored property keeps the untranslated key.
                AlfaDataSet ds = new AlfaDataSet("Name");
                ds.AddEmptyRow();
                ds.PutValue(ds.Count - 1, "Name", Tr.Translate("No"));
                ds.AddEmptyRow();
                ds.PutValue(ds.Count - 1, "Name", Tr.Translate("Optional"));
                ds.AddEmptyRow();
                ds.PutValue(ds.Count - 1, "Name", Tr.Translate("Mandatory"));

                aCtrl.DataSet = ds;

                string enumValue = Cntx.GetStrValue(aView.BaseReference, "ManageTransitions");
                // A missing value is written back as "No", so the stored property and the
                // preselected row agree from the first display.
                if (string.IsNullOrEmpty(enumValue))
                {
                    enumValue = "No";
                    Cntx.PutValue(aView.BaseReference, "ManageTransitions", "No");
                }
                // The stored value is translated to the caption shown in the list.
                string enumData = Tr.Translate(enumValue);
                // Clears any earlier selection so that only the caption matching the stored value
                // is selected.
                aCtrl.DataSet.SelectAll(false);
                aCtrl.DataSet.Select(enumData, true);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetWorkflows(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                IAlfaControl ctrl = aView.FindControlByProperty("ManageTransitions");
                // The decision is read from the ManageTransitions control's current selection
                // rather than the stored property. With no selection the value falls back to the
                // translated "No".
                AlfaIntArray selIndexes = ctrl.DataSet.SelectedIndexes;
                string manageTransitionValue = Tr.Translate("No");

                if (selIndexes.Count > 0)
                    manageTransitionValue = ctrl.DataSet.GetString(selIndexes[0], "Name");

                // Captions are compared because the list rows hold translated text.
                if (manageTransitionValue == Tr.Translate("No"))
                {
                    aCtrl.Enabled = false;
                    aCtrl.DataSet = new AlfaDataSet();
                    return;
                }

                aCtrl.Enabled = true;
                // Only templates whose State equals the Active enum name are listed.
                AlfaSql sql = new AlfaSql("WorkflowTemplate", "Name", "Name");
                sql.Where = "State = '" + AlfaWorkflowTemplate.States.Active.ToString() + "'";
                AlfaDataSet ds = Cntx.GetDataSet(sql);
                // Puts an empty row at index 0 so the list offers a blank entry above the template
                // names.
                ds.InsertRow(0);

                // The current template is preselected by its stored name.
                string workflowName = Cntx.GetStrValue(aView.BaseReference, "RoleTransitioningWorkflow");
                if (!string.IsNullOrEmpty(workflowName))
                    ds.Select(workflowName, true);

                if (workflowName == Tr.Translate("No"))
                {
                    aCtrl.Enabled = false;
                    aCtrl.DataSet = new AlfaDataSet("Name");
                    Cntx.ClearValue(aView.BaseReference, "RoleTransitioningWorkflow");
                    return;
                }
                else
                {
                    aCtrl.Enabled = true;
                    aCtrl.DataSet = ds;
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetPropertyGroups(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Relies on EnterView having created the lazy loader. Later calls return the same data
            // set instance.
            aCtrl.DataSet = _propertyGroupsDataSetLazy.Value;
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void ExitView(IAlfaView aView, bool bRes)
        {
            if (bRes)
            {
                // Compares against the untranslated key "No", the form stored in the property. Any
                // other value requires a workflow template, and saving is stopped with a
                // translated message when none is set.
                if (Cntx.GetStrValue(aView.BaseReference, "ManageTransitions") != "No")
                {
                    if (string.IsNullOrEmpty(Cntx.GetStrValue(aView.BaseReference, "RoleTransitioningWorkflow")))
                        throw new AlfaSolutionException(Tr.Translate("Define a Role Transitioning Workflow Template"));
                }

                else
                    Cntx.ClearValue(aView.BaseReference, "RoleTransitioningWorkflow");
            }
        }
    }
        #endregion
}
