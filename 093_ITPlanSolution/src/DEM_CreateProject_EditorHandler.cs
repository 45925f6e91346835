/*
 * Creates a Project from a demand instance through an editor view. OnEnterView must run first: it
 * stores the demand, picks the project stereotype and pre-fills the controls. It also builds the
 * roles, architecture, indicators and value-node datasets, each with a "Copy" flag that starts as
 * true. OnGetDataSet hands those datasets to the view's controls by name, where the user can clear
 * the flags. On a confirmed exit, OnExitView checks that the name is unique and creates the
 * project with the demand's fields. It then copies the optional responsible user, groups and
 * deputies, along with every flagged row and attachment, and links the demand to the new project.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class DEM_CreateProject_EditorHandler : AlfaExecutable
    {
        /// <summary>
        /// The demand read in OnEnterView. Every Create* query filters on its reference, and
        /// OnExitView creates nothing while it is null.
        /// </summary>
        protected AlfaInstance demInst;
        /// <summary>
        /// These are built in OnEnterView, served in OnGetDataSet and read back by the matching
        /// Copy* method. dsRoles and dsInd can be null, and every Copy* method returns early on a
        /// null or empty set.
        /// </summary>
        protected AlfaDataSet dsRoles;
        protected AlfaDataSet dsArch;
        protected AlfaDataSet dsInd;
        protected AlfaDataSet dsVNodes;

        /// <summary>
        /// An empty value means no suffix, so configuration is looked up on "Project". Otherwise
        /// the class name becomes "Project:" plus this value.
        /// </summary>
        protected string prjStereotype = "";

        #region 'EditorHandler' Event Handlers

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            try
            {
                // This must be assigned before the Create* calls below, because each one builds
                // its query from demInst.Reference.
                demInst = Cntx.GetInstance(aView.BaseReference);
                // A stereotype passed in through the view's globals takes priority over the
                // project manager's default for demand projects.
                if (aView.Globals["ProjectStereotype"] != null)
                {
                    prjStereotype = aView.Globals["ProjectStereotype"] as string;
                }
                else
                {
                    prjStereotype = GetDefaultStereotypeName();
                }

                aView.SetControlValue("edtPrjName", Cntx.GetStrValue(demInst, "Name"));
                aView.SetControlValue("edtPrjDescr", Cntx.GetStrValue(demInst, "Description"));
                // These checkbox values are read back in OnExitView, where any case of "TRUE"
                // turns copying on.
                aView.SetControlValue("cbxRespUser", "True");
                aView.SetControlValue("cbxUserGroups", "True");
                aView.SetControlValue("cbxDeputies", "True");
                DateTime targetDate = Cntx.GetDateTimeValue(demInst, "TargetDate");
                // An unset (MinValue) or past target date is replaced, so the proposed end date is
                // never before today. A missing date becomes exactly one year from today.
                if (targetDate == DateTime.MinValue || targetDate < DateTime.Today)
                {
                    targetDate = DateTime.Today.AddYears(1);
                }
                // Dates are written as current-culture short dates. OnExitView parses them back
                // with that same culture's DateTimeFormat.
                aView.SetControlValue("edtStartDate", DateTime.Today.ToShortDateString());
                aView.SetControlValue("edtEndDate", targetDate.ToShortDateString());

                dsRoles = CreateRolesDataSet();
                dsArch = CreateArchDataSet();
                dsInd = CreateIndicatorsDataSet();
                dsVNodes = CreateValueNodesDataSet();
            }
            catch (Exception err)
            {
                aView.ErrorState.Set(err, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public virtual void OnGetDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Controls with any other name are left untouched. A null dataset from
                // CreateRolesDataSet or CreateIndicatorsDataSet is handed over as it is.
                switch (anObject.Control.Name)
                {
                    case "dsRoles":
                        anObject.DataSet = dsRoles;
                        break;

                    case "dsArch":
                        anObject.DataSet = dsArch;
                        break;

                    case "dsInd":
                        anObject.DataSet = dsInd;
                        break;

                    case "dsValueNodes":
                        anObject.DataSet = dsVNodes;
                        break;
                }
            }
            catch (Exception err)
            {
                anObject.ErrorState.Set(err, AppError.Error);
                // The message also goes to the caption bar so it is visible on the presentation
                // itself.
                anObject.CaptionBarString = err.Message;
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public virtual void OnExitView(IAlfaView aView, bool bRes)
        {
            if (bRes == false)
                return;
            try
            {
                if (demInst == null)
                {
                    return;
                }
                string prjName = aView.GetControlValue("edtPrjName", true);
                // The name check runs before any instance is created, so a duplicate name throws
                // and leaves nothing behind.
                CheckProjectKey(prjName, prjStereotype);
                AlfaInstance prjInst = Cntx.CreateInstance("Project");
                // The stereotype and ID are set first, before the release status and the values
                // are written.
                prjInst.SetStereotypeAndID(prjStereotype);
                ArtifactManager.SetDefaultReleaseStatus(Cntx, prjInst);
                prjInst.PutValue("Name", prjName);
                string strVal = aView.GetControlValue("edtPrjNum", true);
                prjInst.PutValue("Number", strVal);
                strVal = aView.GetControlValue("edtPrjDescr", true);
                prjInst.PutValue("Description", strVal);
                strVal = aView.GetControlValue("cbxRespUser", true);
                // ToUpperInvariant makes the check case-insensitive: "True", "true" and "TRUE" all
                // enable copying.
                if (strVal.ToUpperInvariant().Equals("TRUE"))
                {
                    prjInst.PutValue("ResponsibleUser", 
                        Cntx.GetRefValue(demInst, "ResponsibleUser"));
                }
                strVal = aView.GetControlValue("cbxUserGroups", true);
                if (strVal.ToUpperInvariant().Equals("TRUE"))
                {
                    // The new project's existing group relations are removed before the demand's
                    // groups are added, so the project is meant to end up with the demand's groups
                    // only.
                    AlfaRefArray uGroups = Cntx.GetRefArrayValue(prjInst, "ResponsibleUserGroups");
                    for (int i = 0; i < uGroups.Count; i++)
                    {
                        Cntx.RemoveRelation(prjInst.Reference, "ResponsibleUserGroups", uGroups[i]);
                    }
                    uGroups = Cntx.GetRefArrayValue(demInst, "ResponsibleUserGroups");
                    for (int i = 0; i < uGroups.Count; i++)
                    {
                        Cntx.AddRelation(prjInst.Reference, "ResponsibleUserGroups", uGroups[i]);
                    }
                }
                strVal = aView.GetControlValue("cbxDeputies", true);
                if (strVal.ToUpperInvariant().Equals("TRUE"))
                {
                    // Finds the Deputy rows whose Object is the demand. Each one is copied into a
                    // new Deputy whose Object points to the project.
                    AlfaSql sql = new AlfaSql("Deputy", "");
                    sql.Where = "Object = '" + demInst.Reference?.ToString() + "'";
                    AlfaDataSet dsDeputies = Cntx.GetDataSet(sql);
                    if (!AlfaDataSet.IsNullOrEmpty(dsDeputies))
                    {
                        AlfaInstRefArray instances = new AlfaInstRefArray(dsDeputies.GetRowsReferences());
                        // This loads the referenced instances. RemoveNullInstances then drops
                        // references that could not be loaded, so the loop only sees real
                        // instances.
                        Cntx.ModelSource.GetInstances(instances);
                        instances.RemoveNullInstances();
                        for (int i = 0; i < instances.Count; i++)
                        {
                            AlfaInstance cpInst = Cntx.CreateInstance("Deputy");
                            Cntx.ModelSource.CopyInstance(instances[i].Instance, cpInst, "");
                            cpInst.PutValue("Object", prjInst.Reference);
                        }
                    }
                }
                // Each Copy* method copies only the rows whose "Copy" flag is still set after the
                // user's edits. For attachments, that is the dsAttachments control's dataset.
                CopyRoles(prjInst);
                CopyAttachments(aView, prjInst);
                CopyArchitectureElements(prjInst);
                CopyIndicators(prjInst);
                CopyValueNodes(prjInst);

                // This back-reference marks the demand as assigned to the project just created.
                demInst.PutValue("AssignedToProject", prjInst.Reference);
                prjInst.PutValue("ResponsibleOrganization", Cntx.GetRefValue(demInst, "ResponsibleOrganization"));
                System.Globalization.CultureInfo f = System.Threading.Thread.CurrentThread.CurrentCulture;
                strVal = aView.GetControlValue("edtStartDate", true);
                // DateTime.Parse throws on text that does not match the culture's format. The
                // exception is caught below and reported to the view.
                DateTime iDat = DateTime.Parse(strVal, f.DateTimeFormat);
                prjInst.PutValue("StartDate", iDat);
                strVal = aView.GetControlValue("edtEndDate", true);
                iDat = DateTime.Parse(strVal, f.DateTimeFormat);
                prjInst.PutValue("EndDate", iDat);
            }
            catch (Exception err)
            {
                aView.ErrorState.Set(err, AppError.Error);
            }
        }

        #endregion

        #region Private methods

        private string GetDefaultStereotypeName()
        {
            // Init is called before the default is requested. The result is the stereotype used
            // when the view's globals supply none.
            ProjectManager pm = new ProjectManager(Cntx);
            pm.Init();
            return pm.GetDefaultDemandProjectStereotype();
        }

        private void CheckProjectKey(string aPrjName, string aStereotype)
        {
            AlfaSql sql = new AlfaSql("Project", "");
            // Both values are escaped with GetSqlString and combined with AND. For example, name
            // "Alpha" with stereotype "Demand" throws only if a Project already has both that name
            // and that stereotype.
            sql.Where = $"(AND Name = '{AlfaSql.GetSqlString(aPrjName)}' Stereotype = '{AlfaSql.GetSqlString(aStereotype)}')";
            if (Cntx.GetDataSet(sql).Count != 0)
            {
                throw new AlfaSolutionException(string.Format(
                    SolTr.Translate("Another {0} already has the name {1}. Please define a unique name."),
                    aStereotype, aPrjName));
            }
        }

        /// <summary>
        /// Returns null when the project class has no configured role types. Otherwise it merges
        /// two queries on the demand's roles: one for roles held by persons and one for roles held
        /// by organisational units.
        /// </summary>
        private AlfaDataSet CreateRolesDataSet()
        {
            ClassConfigurationManager ccm = new ClassConfigurationManager(Cntx);
            string className = "Project";
            if (prjStereotype != "")
            {
                className = className + ":" + prjStereotype;
            }
            AlfaRefArray confRoleTypes = ccm.GetConfRefArray(className, "RoleTypes");
            if (confRoleTypes.Count == 0)
            {
                return null;
            }
            AlfaSql sql = new AlfaSql("Role", 
                "RoleType.REFSTR,RoleType.Name,Person.Name,Person.FirstName", "");
            sql.Join = "INNERJOIN RoleType ON Role.RoleType = RoleType.REFSTR\r\n" +
                "INNERJOIN Person ON Role.Responsible = Person.REFSTR";
            sql.Where = "(AND Role.Object = '" + demInst.Reference?.ToString() +
                "' Role.RoleType CONTAINSOR '" + confRoleTypes.ToCommaString() + "')";
            AlfaDataSet roles = Cntx.GetDataSet(sql);
            // The person's name and first name are joined with a space into Person.Name, so name
            // "X" and first name "Y" give "X Y". The column is then renamed so both result sets
            // share the "Responsible" column.
            roles.JoinColumns("Person.Name,Person.FirstName", "Person.Name", " ");
            roles.RenameColumn("Person.Name", "Responsible");

            sql = new AlfaSql("Role", 
                "RoleType.REFSTR,RoleType.Name,OrgaUnit.Name", "");
            sql.Join = "INNERJOIN RoleType ON Role.RoleType = RoleType.REFSTR\r\n" +
                "INNERJOIN OrgaUnit ON Role.Responsible = OrgaUnit.REFSTR";
            sql.Where = "(AND Role.Object = '" + demInst.Reference?.ToString() +
                "' Role.RoleType CONTAINSOR '" + confRoleTypes.ToCommaString() + "')";
            AlfaDataSet orgaRoles = Cntx.GetDataSet(sql);
            orgaRoles.RenameColumn("OrgaUnit.Name", "Responsible");
            roles.AddDataSet(orgaRoles, false);

            // Sorting happens before "Copy" is added, so the flag takes no part in the sort order.
            roles.SortColumns.Set(roles.Columns);
            roles.Sort();
            roles.AddColumn("Copy", AlfaValueType.Boolean, false);
            // Every row starts flagged, so all roles are copied unless the user clears a row.
            roles.SetColumnValue("Copy", new AlfaBoolValue(true));
            // The info gives captions and widths to role type, responsible and copy, which are 40,
            // 50 and 10. The REFSTR column has no entry.
            roles.Info = new AlfaDataSetInfo();
            roles.Info.CreateColInfo(SolTr.Translate("Role Type"), roles.GetColIndex("RoleType.Name"),
                40, true);
            roles.Info.CreateColInfo(SolTr.Translate("Responsible"), roles.GetColIndex("Responsible"),
                50, true);
            roles.Info.CreateColInfo(SolTr.Translate("Copy"), roles.GetColIndex("Copy"),
                10, false);
            return roles;
        }

        /// <summary>
        /// Lists the architecture rows that reference the demand and fills in a display name and a
        /// translated class caption for each object. It never returns null.
        /// </summary>
        private AlfaDataSet CreateArchDataSet()
        {
            AlfaSql sql = new AlfaSql("DemandArch", "Object,Comments");
            sql.Where = "Demand CONTAINS '" + demInst.Reference?.ToString() + "'";
            AlfaDataSet arch = Cntx.GetDataSet(sql);
            arch.AddColumn("ObjectName", AlfaValueType.String, false);
            arch.AddColumn("ClassName", AlfaValueType.String, false);
            arch.AddColumn("Copy", AlfaValueType.Boolean, false);
            arch.SetColumnValue("Copy", new AlfaBoolValue(true));
            AlfaRefArray objects = arch.GetColumnRefArray("Object");
            // Removing duplicate references means each object's name is fetched only once, even
            // when several rows point to it.
            objects.RemoveDuplications();
            while (true)
            {
                AlfaRefArray objs = new AlfaRefArray();
                // Each call fills objs with references of one class, identified by the returned
                // id. The loop ends on the first call that yields none.
                int clId = Cntx.ModelSource.SortReferencesByClass(objects, objs);
                if (objs.Count == 0)
                {
                    break;
                }
                AlfaClass cl = Cntx.FindClassById(clId);
                string cols = "Name";
                if (cl.GetProperty("Version") != null)
                {
                    cols += ",Version";
                }
                if (cl.GetProperty("LevelID") != null)
                {
                    cols += ",LevelID";
                }
                // Only the columns that exist on the class are requested, and the name is built
                // from them. For example, Name "Srv" with Version "2" and LevelID "L1" becomes
                // "Srv v.2" and then "L1 Srv v.2".
                AlfaDataSet data = Cntx.GetDataSet(objs, cols, "");
                if (cl.GetProperty("Version") != null)
                {
                    data.JoinColumns("Name,Version", "Name", " v.");
                }
                if (cl.GetProperty("LevelID") != null)
                {
                    data.JoinColumns("LevelID,Name", "Name", " ");
                }

                for (int i = 0; i < arch.Count; i++)
                {
                    AlfaReference objRef = arch.GetReference(i, "Object");
                    // Rows of the fetched data are found by reference. Rows whose object belongs
                    // to another class are left for that class's pass of the loop.
                    int index = data.Rows.IndexOf(objRef);
                    if (index != -1)
                    {
                        arch.PutValue(i, "ObjectName", data.GetString(index, "Name"));
                        arch.PutValue(i, "ClassName", Tr.TranslateMM(cl.Caption));
                    }
                }                
            }
            // Sorting runs after the names are filled in. Here "Copy" already exists, so it is
            // part of the sort columns.
            arch.SortColumns.Set(arch.Columns);
            arch.Sort();
            arch.Info = new AlfaDataSetInfo();
            arch.Info.CreateColInfo(SolTr.Translate("Architecture Element Type"),
                arch.GetColIndex("ClassName"), 50);
            arch.Info.CreateColInfo(SolTr.Translate("Architecture Element"),
                arch.GetColIndex("ObjectName"), 50);
            arch.Info.CreateColInfo(SolTr.Translate("Copy"), arch.GetColIndex("Copy"),
                10, false);
            return arch;
        }

        /// <summary>
        /// Returns null when the project class configures no evaluation types or the demand has no
        /// matching indicators. Otherwise each row carries a translated semantic value.
        /// </summary>
        private AlfaDataSet CreateIndicatorsDataSet()
        {
            ClassConfigurationManager ccm = new ClassConfigurationManager(Cntx);
            string className = "Project";
            if (prjStereotype != "")
            {
                className = className + ":" + prjStereotype;
            }

            AlfaRefArray confEvTypes = ccm.GetConfRefArray(className, "EvaluationTypes");
            if (confEvTypes.Count == 0)
            {
                return null;
            }
            AlfaSql sql = new AlfaSql("Indicator",
                "EvaluationType.REFSTR,EvaluationType.Name,IndicatorType.REFSTR,IndicatorType.Name,Indicator.Value,Indicator.SemanticValue",
                "EvaluationType.Name,IndicatorType.Name");
            sql.Join = "INNERJOIN IndicatorType ON Indicator.IndicatorType = IndicatorType.REFSTR\r\n" +
                "INNERJOIN EvaluationType ON Indicator.EvaluationType = EvaluationType.REFSTR";

            sql.Where = "(AND Indicator.Object = '" + demInst.Reference?.ToString() +
                "' Indicator.EvaluationType CONTAINSOR '" + confEvTypes.ToCommaString() + "')";

            AlfaDataSet inds = Cntx.GetDataSet(sql);
            if (inds.Count == 0)
                return null;
            EvaluationManager em = new EvaluationManager(Cntx);
            for (int i = 0; i < inds.Count; i++)
            {
                double indValue = inds.GetReal(i, "Indicator.Value");
                // A value of double.MinValue is skipped, so those rows keep the SemanticValue read
                // from the database. Rows with an unknown indicator type keep it as well.
                if (indValue != double.MinValue)
                {
                    AlfaReference indTypeRef = inds.GetReference(i, "IndicatorType.REFSTR");
                    IndicatorType indType = em.GetIndicatorType(indTypeRef);
                    if (indType != null)
                    {
                        inds.PutValue(i, "Indicator.SemanticValue", indType.GetSemanticValueTr(indValue));
                    }
                }
            }
            inds.SortColumns.Set(inds.Columns);
            inds.Sort();
            inds.AddColumn("Copy", AlfaValueType.Boolean, false);
            inds.SetColumnValue("Copy", new AlfaBoolValue(true));
            inds.Info = new AlfaDataSetInfo();
            inds.Info.CreateColInfo(SolTr.Translate("Evaluation"), inds.GetColIndex("EvaluationType.Name"),
                40, true);
            inds.Info.CreateColInfo(SolTr.Translate("Indicator"), inds.GetColIndex("IndicatorType.Name"),
                40, true);
            inds.Info.CreateColInfo(SolTr.Translate("Value"), inds.GetColIndex("Indicator.SemanticValue"),
                10, true);
            inds.Info.CreateColInfo(SolTr.Translate("Copy"), inds.GetColIndex("Copy"),
                10, false);
            return inds;
        }

        /// <summary>
        /// Lists the value nodes linked to the demand whose stereotype is mapped to the project
        /// class. It never returns null.
        /// </summary>
        private AlfaDataSet CreateValueNodesDataSet()
        {
            string className = "Project";
            if (prjStereotype != "")
            {
                className = className + ":" + prjStereotype;
            }

            ValueManager vm = SolutionFactory.CreateValueManager(Cntx);
            AlfaStrArray appStereotypes = vm.GetStereotypes4MappingClass(className);
            AlfaSql sql = new AlfaSql("ValueNode", "ValueNode.Name,ValueNode.Stereotype", "");
            sql.Join = "INNERJOIN ValueNodeArch ON ValueNodeArch.ValueNode = ValueNode.REFSTR";
            sql.Where = "ValueNodeArch.Object CONTAINS '" + demInst.Reference?.ToString() + "'";
            AlfaDataSet data = Cntx.GetDataSet(sql);
            // The loop walks backwards so that RemoveAt does not shift the rows that are still to
            // be checked.
            for (int i = data.Count - 1; i >= 0; i--)
            {
                string stereotype = data.GetString(i, "ValueNode.Stereotype");
                if (appStereotypes.Contains(stereotype) == false)
                {
                    data.Rows.RemoveAt(i);
                }
            }
            data.AddColumn("Copy", AlfaValueType.Boolean, false);
            data.SetColumnValue("Copy", new AlfaBoolValue(true));
            data.SortColumns.Set(data.Columns);
            data.Sort();
            data.Info = new AlfaDataSetInfo();
            data.Info.CreateColInfo(SolTr.Translate("Value Node"), data.GetColIndex("ValueNode.Name"),
                50);
            data.Info.CreateColInfo(SolTr.Translate("Value Node Type"), data.GetColIndex("ValueNode.Stereotype"),
                50);
            data.Info.CreateColInfo(SolTr.Translate("Copy"), data.GetColIndex("Copy"),
                10, false);
            return data;
        }

        /// <summary>
        /// Each flagged row's Role is copied field by field into a new Role whose Object is then
        /// repointed from the demand to the project. Rows whose instance cannot be loaded are
        /// skipped.
        /// </summary>
        private void CopyRoles(AlfaInstance aPrjInst)
        {
            if (AlfaDataSet.IsNullOrEmpty(dsRoles))
                return;
            for (int i = 0; i < dsRoles.Count; i++)
            {
                if (dsRoles.GetBool(i, "Copy") == false)
                {
                    continue;
                }
                AlfaInstance role = Cntx.GetInstance(dsRoles[i].Reference);
                if (role != null)
                {
                    AlfaInstance cpRole = Cntx.CreateInstance("Role");
                    Cntx.ModelSource.CopyInstance(role, cpRole, "");
                    cpRole.PutValue("Object", aPrjInst.Reference);
                }
            }
        }

        private void CopyAttachments(IAlfaView aView, AlfaInstance aPrjInst)
        {
            // The attachments dataset comes from the view's presentation object, not from a field.
            // The method returns quietly if the control, its presentation or its rows are missing.
            AlfaControl aCtrl = ((AlfaView)aView).FindControl("dsAttachments") as AlfaControl;
            if (aCtrl == null)
                return;
            AlfaPresentationDataSet aPrDataSet = aCtrl.PresentationObject as AlfaPresentationDataSet;
            if (aPrDataSet == null)
                return;
            AlfaDataSet dataSet = aPrDataSet.DataSet;
            if (AlfaDataSet.IsNullOrEmpty(dataSet))
                return;
            for (int i = 0; i < dataSet.Count; i++)
            {
                if (dataSet.GetBool(i, "Copy") == false)
                    continue;
                AlfaReference attachmentRef = dataSet[i].Reference;
                string className = Cntx.GetClassName(attachmentRef);
                // Documents are shared by adding a relation to the project. URIs are duplicated
                // with only NAME, LINK and CATEGORY copied, then attached through OBJECT. Rows of
                // any other class are ignored.
                switch (className)
                {
                    case "ALFA_IDOCUMENT":
                        Cntx.AddRelation(aPrjInst.Reference, "Documents", attachmentRef);
                        break;
                    case "ALFA_URI":
                        AlfaInstance uriInst = Cntx.GetInstance(attachmentRef);
                        if (uriInst != null)
                        {
                            AlfaInstance cpInst = Cntx.CreateInstance("ALFA_URI");
                            Cntx.ModelSource.CopyInstance(uriInst, cpInst, "NAME,LINK,CATEGORY");
                            cpInst.PutValue("OBJECT", aPrjInst.Reference);
                        }
                        break;
                }

            }
        }

        private void CopyArchitectureElements(AlfaInstance aPrjInst)
        {
            if (AlfaDataSet.IsNullOrEmpty(dsArch))
                return;
            for (int i = 0; i < dsArch.Count; i++)
            {
                if (dsArch.GetBool(i, "Copy") == false)
                {
                    continue;
                }
                AlfaInstance arch = Cntx.GetInstance(dsArch[i].Reference);
                if (arch != null)
                {
                    // The copied element is pointed at the project and typed "Input".
                    AlfaInstance cpArch = Cntx.CreateInstance("ProjectArch");
                    Cntx.ModelSource.CopyInstance(arch, cpArch, "");
                    cpArch.PutValue("Project", aPrjInst.Reference);
                    cpArch.PutValue("Type", "Input");
                }
            }
        }

        private void CopyIndicators(AlfaInstance aPrjInst)
        {
            if (AlfaDataSet.IsNullOrEmpty(dsInd))
                return;
            for (int i = 0; i < dsInd.Count; i++)
            {
                if (dsInd.GetBool(i, "Copy") == false)
                {
                    continue;
                }
                AlfaInstance ind = Cntx.GetInstance(dsInd[i].Reference);
                if (ind != null)
                {
                    AlfaInstance cpInd = Cntx.CreateInstance("Indicator");
                    Cntx.ModelSource.CopyInstance(ind, cpInd, "");
                    cpInd.PutValue("Object", aPrjInst.Reference);
                    // Every copied indicator gets its own scan instance, created right after its
                    // Object is set to the project.
                    EvaluationManager.CreateIndicatorScanInstance(Cntx, cpInd.Reference);
                }
            }
        }

        private void CopyValueNodes(AlfaInstance aPrjInst)
        {
            if (AlfaDataSet.IsNullOrEmpty(dsVNodes))
                return;
            for (int i = 0; i < dsVNodes.Count; i++)
            {
                if (dsVNodes.GetBool(i, "Copy") == false)
                {
                    continue;
                }
                // Value nodes are not duplicated. A new ValueNodeArch links each flagged existing
                // node to the project.
                AlfaInstance vnArch = Cntx.CreateInstance("ValueNodeArch");
                vnArch.PutValue("ValueNode", dsVNodes[i].Reference);
                vnArch.PutValue("Object", aPrjInst.Reference);
            }
        }

        #endregion
    }
}
