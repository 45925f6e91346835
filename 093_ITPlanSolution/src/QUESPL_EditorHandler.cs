/*
 * An editor handler for a view whose base object stores a Class, an Owner, a CheckResp flag, and
 * selections of role types, rights queries and object queries. On entering the view, it sets the
 * status object from Owner and builds a sorted list of class names from the "QuestionRuleClasses"
 * XML definition. That list is kept in a field and later read by the classes picker. The other
 * control-data handlers each build a dataset of candidates and preselect the rows already stored
 * on the object. On a confirmed exit, the handler requires at least one role type or rights query
 * unless CheckResp is set.
 */
using System;
using System.IO;
using System.Xml;
using AlfaCore;
using QuanoLix;
using ZendeLin;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class QUESPL_EditorHandler : ArtifactEditorHandler
    {
        /// <summary>
        /// Filled by OnEnterView and read by OnGetClasses, so the classes picker relies on the view
        /// having been entered first.
        /// </summary>
        private AlfaStrArray allClasses;
        /// <summary>
        /// Parsed from the XML definition, and cleared and refilled on each GetClassess call so
        /// entries from an earlier call don't accumulate.
        /// </summary>
        private AlfaClassEntryArray classEntries = new AlfaClassEntryArray();

        public QUESPL_EditorHandler()
        {

        }

        /// <summary>
        /// Collects the names of model classes that are named by a ClassEntry and have a table. For
        /// entries flagged SubClasses, it also collects every descendant that has a table. Example:
        /// an entry for A with SubClasses, where A has a table and its children B has one and C
        /// does not, yields A and B. The result is sorted.
        /// </summary>
        public AlfaStrArray GetClassess()
        {
            AlfaStrArray ret = new AlfaStrArray();
            AlfaXmlObject alfaXmlObject = Cntx.ModelSource.ViewManager.GetXmlObjectDef("QuestionRuleClasses");

            this.classEntries.Clear();
            // Without the definition no entries are read, every class is skipped, and the result
            // is empty.
            if (alfaXmlObject != null)
            {
                this.ReadXmlObject(alfaXmlObject.XmlDef);
            }
         
            for (int i = 0; i < Cntx.ModelSource.Classes.Count; i++)
            {
                AlfaClass theClass = Cntx.ModelSource.Classes[i];
                // Classes with no matching entry contribute nothing, even when they have a table.
                AlfaClassEntry entry = this.classEntries.Find(theClass.Name);
                if (entry != null)
                {
                    // The parent's own table check is separate from the SubClasses flag, so a
                    // parent without a table can still add its descendants.
                    if (theClass.HasTable)
                    {
                        ret.Adjoin(theClass.Name);
                    }
                    if (entry.SubClasses)
                    {
                        AlfaClassArray classes = new AlfaClassArray();

                        theClass.GetAllChildren(classes);
                        for (int j = 0; j < classes.Count; j++)
                        {
                            AlfaClass subClass = classes[j];
                            if (subClass.HasTable)
                            {
                                ret.Adjoin(subClass.Name);
                            }
                        }
                    }
                }
            }

            ret.Sort();
            return ret;
        }

        /// <summary>
        /// Reads an XML string and adds one AlfaClassEntry per ClassEntry element, letting the
        /// entry read its content from the reader positioned on that element. An empty string
        /// leaves the entries unchanged. Parse errors propagate to the caller.
        /// </summary>
        protected void ReadXmlObject(string aDef)
        {
            if (aDef == "")
            {
                return;
            }

            XmlTextReader theReader = null;
            StringReader sr = null;

            try
            {
                sr = new StringReader(aDef);
                theReader = new XmlTextReader(sr);

                while (theReader.Read())
                {
                    // Elements of any other name are passed over, at any depth.
                    if (theReader.NodeType == XmlNodeType.Element && theReader.Name == "ClassEntry")
                    {
                        AlfaClassEntry entry = new AlfaClassEntry();
                        entry.ReadXml(theReader);
                        this.classEntries.Add(entry);
                    }
                }
            }
            finally
            {
                // Both readers are closed even when parsing throws, and the exception still
                // reaches the caller.
                if (sr != null)
                {
                    sr.Close();
                }
                if (theReader != null)
                {
                    theReader.Close();
                }
            }
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            // The class list is built before the base handler runs. Any failure here is recorded
            // in the view's error state instead of propagating.
            try
            {
                this.SetStatusObject(this.Cntx.GetRefValue(aView.BaseReference, "Owner"));
                this.allClasses = this.GetClassess();
                this.allClasses.Sort();
                base.OnEnterView(aView);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            try
            {
                var checkres = this.Cntx.GetBoolValue(aView.BaseReference, "CheckResp");
                AlfaRefArray roleTypes = this.Cntx.GetRefArrayValue(aView.BaseReference, "RoleTypes");
                AlfaRefArray rightsQueries = this.Cntx.GetRefArrayValue(aView.BaseReference, "RightsQueries");

                // Validation applies only when the exit is confirmed and CheckResp is false.
                // Example: with CheckResp false, RoleTypes empty and RightsQueries null, the
                // exception is thrown, recorded by the catch, and base.OnExitView is skipped.
                if (bRes && !checkres)
                {
                    if (roleTypes == null || roleTypes.Count == 0)
                    {
                        if (rightsQueries == null || rightsQueries.Count == 0)
                        {
                            throw new Exception(Tr.Translate("Select Authorized User Policy or Role Types or Permission Rules"));
                        }
                    }
                }

                // Reached only when validation passes or is not required.
                base.OnExitView(aView, bRes);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetClasses(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Selects every row whose Name equals the stored Class, so the picker opens on the
                // current value.
                string theClass = this.Cntx.GetStrValue(aView.BaseReference, "Class");
                AlfaDataSet dataSet = this.Cntx.CreateStringDataSet(this.allClasses, false, false, false);
                for (int i = dataSet.Count - 1; i >= 0; i--)
                {
                    if (dataSet.GetString(i, "Name") == theClass)
                    {
                        dataSet.Select(i, true);
                    }
                }

                aCtrl.DataSet = dataSet;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetObjectQueries(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // The control gets an empty dataset first, so an early return on an empty Class,
                // or a later exception, leaves it blank.
                aCtrl.DataSet = Cntx.CreateDataSet("", "");
                string theClass = this.Cntx.GetStrValue(aView.BaseReference, "Class");
                if (theClass == "")
                {
                    return;
                }

                AlfaRefArray queries = Cntx.GetRefArrayValue(aView.BaseReference, "ObjectQueries");
                int reportClassId = Cntx.GetClassId("ALFA_REPORT");
                queries.RemoveIfClass(reportClassId, false);
                // Reports are read for the selected class. Only Query-type reports whose category
                // passes the QuestionnairePolicies use-case check become rows. Each row's
                // reference is the report reference and its single Name column holds the report
                // name.
                AlfaReportArray reports = AlfaReportManager.ReadReports(Cntx, theClass);
                AlfaDataSet dataSet = this.Cntx.CreateDataSet("", "");
                dataSet.AddColumn("Name", AlfaValueType.String, false);
                for (int i = 0; i < reports.Count; i++)
                {
                    var report = reports[i];
                    if (report.Type == AlfaReport.Types.Query || report.Type == AlfaReport.Types.Query)
                    {
                        if (MMUseCaseManager.CheckReportCategory(Cntx.ModelSource, MMUseCaseManager.UseCases.QuestionnairePolicies, report.Category))
                        {
                            dataSet.AddEmptyRow(report.Reference).Values[0].Set(report.Name);
                        }
                    }
                }

                // Rows whose report reference is already in ObjectQueries are preselected.
                for (int i = 0; i < dataSet.Count; i++)
                {
                    if (queries.Contains(dataSet[i].Reference))
                    {
                        dataSet.Select(i, true);
                    }
                }

                aCtrl.DataSet = dataSet;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Works like OnGetObjectQueries, but always reads reports of the Person class regardless
        /// of Class, and preselects from the stored RightsQueries.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetRightsQueries(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Cleared first so a failure below leaves an empty list on the control.
                aCtrl.DataSet = Cntx.CreateDataSet("", "");

                AlfaRefArray queries = Cntx.GetRefArrayValue(aView.BaseReference, "RightsQueries");
                AlfaReportArray reports = AlfaReportManager.ReadReports(Cntx, "Person");
                AlfaDataSet dataSet = this.Cntx.CreateDataSet("", "");
                dataSet.AddColumn("Name", AlfaValueType.String, false);
                for (int i = 0; i < reports.Count; i++)
                {
                    var report = reports[i];
                    if (report.Type == AlfaReport.Types.Query || report.Type == AlfaReport.Types.Query)
                    {
                        if (MMUseCaseManager.CheckReportCategory(Cntx.ModelSource, MMUseCaseManager.UseCases.QuestionnairePolicies, report.Category))
                        {
                            dataSet.AddEmptyRow(report.Reference).Values[0].Set(report.Name);
                        }
                    }
                }

                for (int i = 0; i < dataSet.Count; i++)
                {
                    if (queries.Contains(dataSet[i].Reference))
                    {
                        dataSet.Select(i, true);
                    }
                }

                aCtrl.DataSet = dataSet;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetRoleTypes(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Starts the control empty, so an empty Class or a failure shows no role types.
                aCtrl.DataSet = Cntx.CreateDataSet("", "");
                string theClass = this.Cntx.GetStrValue(aView.BaseReference, "Class");
                if (theClass == "")
                {
                    return;
                }

                ClassConfigurationManager manager = new ClassConfigurationManager(Cntx);
                // Role types configured for the class restrict the choices. If none are
                // configured, every RoleType object, sorted by Name, is offered instead.
                AlfaRefArray roleTypes = manager.GetConfRefArray(theClass, "RoleTypes");
                AlfaDataSet roleTypesDataSet = null;

                if (roleTypes.Count == 0)
                {
                    AlfaSql sql = new AlfaSql("RoleType", "Name", "Name");
                    roleTypesDataSet = this.Cntx.GetDataSet(sql);
                }
                else
                {
                    roleTypesDataSet = this.Cntx.GetDataSet(roleTypes, "Name", "Name");
                }

                // The variable is reused: it now holds the object's stored selection, whose
                // references are selected in the dataset.
                roleTypes = Cntx.GetRefArrayValue(aView.BaseReference, "RoleTypes");
                for (int i = 0; i < roleTypes.Count; i++)
                {
                    roleTypesDataSet.Select(roleTypes[i], true);
                }

                aCtrl.DataSet = roleTypesDataSet;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
